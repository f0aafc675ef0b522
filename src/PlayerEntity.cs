/*
 * Holds the data shared by player objects (identity, current hand and several Records) and works
 * out what a player may claim with an offered card. Profile fields persist through Root under
 * "user_" plus userid, while the session record is keyed by username instead. FindAllActions reads
 * currentHand.myCards and returns one MJCommand per possible claim, ending with a win test on the
 * hand plus the card.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerEntity 
{		
	public string userid;
	public string username;
	public string imageFile;
	public Gender_ gender;
	public MJHand currentHand;
	public Record currentRecord;
	public Record sessionRecord;
	public Record scoringRecord;
	public Record battleRecord;
	public Record onlineRecord;
	public AIAgent aiAgent;											 
	
 	public Texture2D photo;		
	/// <summary>
	/// Static, so one texture cache keyed by string is shared by every instance.
	/// </summary>
	public static Dictionary<string, Texture2D> photoCenter = new Dictionary<string, Texture2D>();
					
	/// <summary>
	/// The name comes from the "_username" key when it exists, otherwise from the bare header key,
	/// which is the one ArchiveProfile writes.
	/// </summary>
	public void UnarchiveUserProfile(){		
		var headerName = "user_" + userid;
		if (Root.HasKey(headerName +"_username"))
		   this.username = Root.ReadString(headerName+"_username");
		else
		   this.username = Root.ReadString(headerName);
		this.imageFile = Root.ReadString(headerName+"_userimage");
		this.gender = (Gender_) Root.ReadInt(headerName+"_gender");
	}
	
	protected void ArchiveProfile(){
		var headerName = "user_" + userid;
		Root.WriteString(headerName, username);
		// A null image is skipped, so any image stored earlier stays in place.
		if (imageFile !=null)
		     Root.WriteString(headerName+"_userimage", imageFile);
		Root.WriteInt(headerName+"_gender",(int) gender);
	}	
	
	/// <summary>
	/// Keyed by username, not userid, and uses the plain record layout rather than the encrypted
	/// one.
	/// </summary>
	public void ArchiveSessionRecord(){
		 sessionRecord.ArchiveRecord(username+"_session");
	}
	
	public void UnarchiveSessionRecord(){
		sessionRecord = Record.UnarchiveRecord(username+"_session");
	}
	

	
	/// <summary>
	/// Claims come out in a fixed order: kong, pong, chows, then win. With three matching cards
	/// both kong and pong are offered, because the pong test is at least two.
	/// </summary>
	public List<MJCommand> FindAllActions(Card card){	
		
		MonoBehaviour.print("FindAllActions,username="+username);
		
		var result = new List<MJCommand>();		
		
		//碰(Pong),開(Kong)		
		List<Card> sameTypeCards = Card.FindSameTypeCards(this.currentHand.myCards, card);
				
		if (sameTypeCards.Count == 3){
			result.Add(new MJCommand(MJAction.MJ_KONG, sameTypeCards));			
		}	
				
		if (sameTypeCards.Count >= 2){
			 List<Card> cards = new List<Card>(); 			 
			 cards.Add(sameTypeCards[0]);
			 cards.Add(sameTypeCards[1]);
			 result.Add(new MJCommand(MJAction.MJ_PONG, cards));			 			
		}
		
		if (card.IsSequenceCard()){
					
		   var sameGroupCards = Card.GetSameGroupCards(this.currentHand.myCards, card);
		   
		   Card frontFrontCard = null;
		   Card frontCard = null;
		   Card backCard = null;
		   Card backBackCard = null;
			   
		   // Each neighbour slot keeps the first card of its type, so duplicate cards add no extra
		   // chows. Example: card 5 with 3, 4 and 6 in its group fills front-front, front and
		   // back, giving chows (3,4) and (4,6) only.
		   foreach(Card c in sameGroupCards){				
			    if(frontFrontCard == null && c.GetCardType()== card.GetCardType()-2)
			    {
				   frontFrontCard = c;					  
 			    }
			    else if(frontCard == null && c.GetCardType()==card.GetCardType()-1)
			    {
				     frontCard = c;					  
			    }
			    else if(backCard ==null && c.GetCardType()==card.GetCardType()+1)
			    {
				     backCard = c;					  
			    }
			    else if(backBackCard == null && c.GetCardType()==card.GetCardType()+2)
			    {
				     backBackCard = c;					  
			    }
			}  //foreach 								   
					
		    if (frontFrontCard != null && frontCard != null){
		       var cards = new List<Card>();
		       cards.Add(frontFrontCard);
		       cards.Add(frontCard);
		       result.Add(new MJCommand(MJAction.MJ_CHOW, cards));
		    }
		    if (frontCard != null && backCard != null){
		       var cards = new List<Card>();
		       cards.Add(frontCard);
		       cards.Add(backCard);
		       result.Add(new MJCommand(MJAction.MJ_CHOW, cards));
		    }
		    if (backCard != null && backBackCard != null){
		       var cards = new List<Card>();
		       cards.Add(backCard);
		       cards.Add(backBackCard);
		       result.Add(new MJCommand(MJAction.MJ_CHOW, cards));	  
		    }				
			
		} //if
		   
		//check whether this player can win with this card
		List<Card> tmpCards = new List<Card>(currentHand.myCards);				
	    // A hand waiting for a card holds 3n+1 cards, for example 13; adding the card makes 14,
	    // which are sorted for IsWinHand. Any other count is only logged, and the win test then
	    // runs on the hand without the card.
	    if (tmpCards.Count % 3 == 1){
			tmpCards.Add(card);	
		    tmpCards.Sort(new CardOrder());
		}
		else{	
			MonoBehaviour.print("error: wrong number cards of hand");	
			Card.Print(tmpCards);
		}
				
		MonoBehaviour.print("FindAllActions,Card.IsWinHand (tmpCards)="+Card.IsWinHand(tmpCards));
		if (Card.IsWinHand(tmpCards)){
			result.Add(new MJCommand(MJAction.MJ_WIN, null));
		}
				
		return result;
		
	}					
}
