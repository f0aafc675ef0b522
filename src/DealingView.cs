/*
 * Animates the opening deal. StartDeal stores the players, dealer seat, door seat and dice, makes
 * one site view per seat and enables the component. Update advances dealingStep once per frame and
 * fires the completion delegate when it reaches 100. OnGUI keeps no wall state of its own: each
 * call rebuilds the wall and every seat's dealt count from dealingStep alone. It then draws the
 * wall as a square, moves the tiles in flight toward the receiving seat and hands each seat its
 * count through DrawDealing.
 */
using UnityEngine;
using System.Collections.Generic;

public class DealingView : MonoBehaviour 
{
	private const int dealingSpeed = 3;

	private const int WALL_SPACE_X = 52;
	private const int WALL_SPACE_Y = 44;
	
	private const int WALL_HEIGHT = 7;

	public delegate void ProcessDealingCompleteDelegate();
	
	private int theme;
	private bool useFlower;
	
	
	private List<PlayerEntity> players;
	private int dealer;
	private int door;
	private int stage;
	private int[] diceValue;
	private int dealingStep;
	
	/// <summary>
	/// Per-seat counts indexed by seat - 1, zeroed and recomputed in every OnGUI.
	/// </summary>
	private int[] dealtCards = new int[4];
	
	private SouthSiteView southView;
	private WestSiteView westView;
	private NorthSiteView northView;
	private EastSiteView eastView;
	
	private ProcessDealingCompleteDelegate dealingCompleteDelegate;
	
	public DealingView(){
	
	}
	
	public void StartDeal(List<PlayerEntity> players, int dealer, int door, int[] diceValue, ProcessDealingCompleteDelegate _delegate){
		this.players = players;
		this.dealer = dealer;
		this.door = door;
		this.diceValue = diceValue;
		
		dealingCompleteDelegate = _delegate;
		
		enabled = true;
		
		stage = 1;

		// Seats are numbered 1..4 and map to list indexes 0..3, so dealer == 1 marks south as
		// dealer. players[0] is cast to Player, so it must be one.
		southView = new SouthSiteView(this, (Player)players[0], dealer == 1);
		westView = new WestSiteView (this, players[1], dealer == 2);
		northView = new NorthSiteView (this, players[2], dealer == 3);
		eastView = new EastSiteView(this, players[3], dealer == 4);
	}
	
	// Use this for initialization
	void Start () {
		print("DealingView start!");
		
		// theme selects the OnGUI background, e.g. theme 0 loads "bg_w1".
		theme = Root.ReadInt ("theme");
		useFlower = Root.ReadInt ("useFlower") != 0;
	}
	
	// Update is called once per frame
	void Update () {
		dealingStep ++;
		// The == test fires the delegate once, at frame 100; later frames keep counting without
		// calling it again.
		if (dealingStep == 100) {
			dealingCompleteDelegate();
		}
	}
	
	
	
	void OnGUI ()
	{
		Texture2D background = Root.LoadImage ("bg_w" + (theme + 1));
		GUI.DrawTexture (new Rect(0, 0, Screen.width, Screen.height), background);
		
		// stage stays 0 until StartDeal sets it, so before then only the background is drawn.
		if (stage == 0) return;
		
		int total = diceValue [0] + diceValue [1] + diceValue [2] + 3;
		

		int doorSiteIndex = door;
		
		
		int[,] wall = new int[4, 18];
		// Each stack holds 2 tiles: 144 tiles with flowers give 18 stacks per side, and 136
		// without give 17. The array is sized for 18 so either fits.
		int standLength = (144 - (useFlower ? 0 : 8)) / 8;
		for (int i=0; i<4; i++) {
			for (int j=0; j<standLength; j++) {
				wall[i, j] = 2;
			}
			dealtCards[i] = 0;
		}
		
		int totalPickingNum = total - 1;
		
		
		int preDealingSteps = 5;
		
		int speed = dealingSpeed;

		bool isFinal = false;
		int finalSiteIndex = 0;
		int finalStandIndex = 0; 
		int currentSiteIndex = dealer;
		
		int tilesPerPick = 4;
		
		int finalDealingSiteIndex = 1;
		int finalSiteStandIndex = 0;
		int pickingCount = 1;
		// The first 5 steps show the untouched wall. After that, every 3 steps begins a new
		// picking group: step 6 gives pickingCount 1 in group 1, step 8 gives count 3 in group 1,
		// and step 9 gives count 1 in group 2. Groups cap at 17, which sets isFinal.
		if (dealingStep > preDealingSteps) {
			
			pickingCount = (dealingStep - preDealingSteps - 1) % speed + 1; // 1~3
			int pickingGroup = (dealingStep - preDealingSteps - 1) / speed + 1; // 1~n
			if (pickingGroup > 17) {
				pickingGroup = 17;	
				isFinal = true;			
			}else if(dealingStep % (speed * 2) == 1){
                Root.PlaySound("dealer");
            }
			
			// Picking starts at stack number total of the door seat. If that runs past the side's
			// end it moves to the previous seat, e.g. total 20 with 18 stacks starts at stack 2 of
			// the previous seat.
			int siteIndex = doorSiteIndex;
			int standIndex = totalPickingNum + 1;
			
			if (standIndex >= standLength) {
				siteIndex = HKMahjongGame.PrevSeat (siteIndex);
				standIndex = standIndex - standLength;
			}
			
			// Groups 0..11 each take two whole stacks (4 tiles); groups 12 and later take one
			// tile, emptying a stack every second pick. Each finished group credits the receiving
			// seat and passes to the next seat. The last group is still moving, so it is instead
			// recorded in finalSiteIndex and finalStandIndex for the animation below, unless
			// isFinal.
			for (int i=0; i<pickingGroup; i++) {
				if (i >= 12) {
					tilesPerPick = 1;
					// Columns are stored reversed (standLength - 1 - standIndex), so the stored
					// column counts down as standIndex counts up.
					wall [siteIndex - 1, standLength - 1 - standIndex]--;
					if (wall [siteIndex - 1, standLength - 1 - standIndex] <= 0) {
                        if ((++standIndex) >= standLength)
                        {
							siteIndex = HKMahjongGame.NextSeat (siteIndex);
							standIndex = 0;
						}							                      
					}
					if (i != pickingGroup - 1 || isFinal) {							
						dealtCards [currentSiteIndex - 1] += 1;
						currentSiteIndex = HKMahjongGame.NextSeat (currentSiteIndex);
					} else {
						finalSiteIndex = siteIndex;
						finalStandIndex = standIndex;
					}
				} else {
					wall [siteIndex - 1, standLength - 1 - standIndex] = 0;
					standIndex ++;
					if (standIndex >= standLength) {
						siteIndex = HKMahjongGame.NextSeat (siteIndex);
						standIndex = 0;
					}
					wall [siteIndex - 1, standLength - 1 - standIndex] = 0;
					if (i != pickingGroup - 1 || isFinal) {								
						dealtCards [currentSiteIndex - 1] += 4;
						currentSiteIndex = HKMahjongGame.NextSeat (currentSiteIndex);
					} else {
						finalSiteIndex = siteIndex;
						finalStandIndex = standIndex;
					}
					standIndex ++;
					if (standIndex >= standLength) {
						siteIndex = HKMahjongGame.NextSeat (siteIndex);
						standIndex = 0;
					}
				}
			}

			// At the cap, the next stack to pick is remembered so the wall drawing leaves off its
			// top tile, and the dealer's count gets one more.
			if(isFinal){				
				finalDealingSiteIndex = siteIndex;
				finalSiteStandIndex = standLength - 1 - standIndex;
				
				dealtCards [dealer - 1] ++;
			}
		}
		
		Texture2D standSHide = Root.LoadImage ("s4");
		Texture2D standWEHide = Root.LoadImage ("s3");
		
		Vector2 standSHideSize = Root.ConvertSizeAspect(standSHide);
		Vector2 standWEHideSize = Root.ConvertSizeAspect(standWEHide);
		
		// standSize is the stack spacing after aspect conversion, halved by factor. The wall is
		// laid out as 18 by 18 stacks centered on the reference screen, with WALL_HEIGHT added
		// vertically for the raised top layer.
		Vector2 standSize = Root.ConvertSizeAspect(new Vector2 (WALL_SPACE_X, WALL_SPACE_Y));
		
		float factor = 0.5f;
		standSize *= factor;
		
		float standLineSpace = standSize.x * 18;
		float standColumnSpace = standSize.y * 18 + WALL_HEIGHT;
		
		float startPosX = (Root.REF_SCREEN_WIDTH - standLineSpace) / 2;
		float startPosY = (Root.REF_SCREEN_HEIGHT - standColumnSpace) / 2;
		
		
		
		float top = startPosX;
		float topY = startPosY - 5 - standSHideSize.y * factor;
		
		float bottomY = startPosY + standColumnSpace + 5;
		
		float left = startPosX - 5 - standWEHideSize.x * factor;
		
		float right = startPosX + standLineSpace + 13;
		float rightY = startPosY;

		float sizeSH = standSHide.width;
		float hSizeSH = standSHide.height;
		
		float sizeWEH = standWEHide.width;
		float hSizeWEH = standWEHide.height;
		
		Rect standSHideRect = new Rect (0, 0, 1, 1);
		Rect standWEHideRect = new Rect (0, 0, 1, 1);
		
		sizeSH *= factor;
		hSizeSH *= factor;
		sizeWEH *= factor;
		hSizeWEH *= factor;

		// Each pass draws stack pos on all four sides: seats 3 and 4 (top and right) read their
		// columns reversed, seats 1 and 2 read them forward. A stack with any tile draws its lower
		// layer, and one still at 2 also draws an upper layer WALL_HEIGHT higher, except the stack
		// remembered at the cap.
		for (int pos=0; pos<standLength; pos++) {
			if (wall [2, standLength - 1 - pos] > 0) {
				Rect rect = new Rect (top, topY, sizeSH, hSizeSH);
				Root.DrawImage (rect, standSHide, standSHideRect, true);
				
				if(wall[2, standLength - 1 - pos] == 2 && (isFinal == false || finalDealingSiteIndex != 3 || finalSiteStandIndex != standLength - 1 - pos)){
					rect.y -= WALL_HEIGHT;
					Root.DrawImage (rect, standSHide, standSHideRect, true);
				}
			}
			if (wall [0, pos] > 0) {
				Rect rect = new Rect (top, bottomY, sizeSH, hSizeSH);
				Root.DrawImage (rect, standSHide, standSHideRect, true);
				
				if(wall[0, pos] == 2 && (isFinal == false || finalDealingSiteIndex != 1 || finalSiteStandIndex != pos)){
					rect.y -= WALL_HEIGHT;
					Root.DrawImage (rect, standSHide, standSHideRect, true);
				}
			}
			top += standSize.x;
			if (wall [1, pos] > 0) {
				Rect rect = new Rect (left, rightY, sizeWEH, hSizeWEH);
				Root.DrawImage (rect, standWEHide, standWEHideRect, true);
				
				if(wall[1, pos] == 2 && (isFinal == false || finalDealingSiteIndex != 2 || finalSiteStandIndex != pos)){
					rect.y -= WALL_HEIGHT;
					Root.DrawImage (rect, standWEHide, standWEHideRect, true);
				}
			}
			if (wall [3, standLength - 1 - pos] > 0) {
				Rect rect = new Rect (right, rightY, sizeWEH, hSizeWEH);
				Root.DrawImage (rect, standWEHide, standWEHideRect, true);
				
				if(wall[3, standLength - 1 - pos] == 2 && (isFinal == false || finalDealingSiteIndex != 4 || finalSiteStandIndex != standLength - 1 - pos)){
					rect.y -= WALL_HEIGHT;
					Root.DrawImage (rect, standWEHide, standWEHideRect, true);
				}
			}
			rightY += standSize.y;
		}
		if (finalSiteIndex != 0 && pickingCount != 0) {		// for final stand, the initial movement
			// horizPos and vertPos give, per seat, where stack finalStandIndex sits on that side,
			// indexed by seat - 1; siteX and siteY give each seat's destination point near the
			// screen edge.
			float[] horizPos = new float[]{
				startPosX + (standLength - 1 - finalStandIndex) * sizeSH,
				left,
				startPosX + finalStandIndex * sizeSH,
				right
			};
			float[] vertPos = new float[]{
				bottomY,
				startPosY + (standLength - 1 - finalStandIndex) * WALL_SPACE_Y * factor,
				topY,
				startPosY + finalStandIndex * WALL_SPACE_Y * factor
			};
			
			float posX = horizPos[finalSiteIndex - 1];
			float posY = vertPos[finalSiteIndex - 1];
			
			float[] siteX = new float[]{(Root.REF_SCREEN_WIDTH - 12) / 2, 10, (Root.REF_SCREEN_WIDTH - 12) /2, Root.REF_SCREEN_WIDTH - 10- 18};
			float[] siteY = new float[]{Root.REF_SCREEN_HEIGHT - 10- 18, (Root.REF_SCREEN_HEIGHT - 12) /2, 10, (Root.REF_SCREEN_HEIGHT - 12) /2};
			
			float endX = siteX[currentSiteIndex - 1];
			float endY = siteY[currentSiteIndex - 1];
			
			int totalSteps = speed;
			
			// A linear step toward the receiver: pickingCount 1 of 3 moves a third of the way, and
			// 3 of 3 lands on the seat point.
			posX = (endX - posX) / totalSteps * pickingCount + posX;
			posY = (endY - posY) / totalSteps * pickingCount + posY;
			
			// Even seats (2 and 4) are the vertical sides, so their second stack goes one stack
			// spacing lower; odd seats place it one tile width to the right. With tilesPerPick 4
			// both layers of both stacks are drawn, otherwise a single tile.
			if(finalSiteIndex % 2 == 0){
				Rect rect = new Rect (posX, posY, sizeWEH, hSizeWEH);
				Root.DrawImage (rect, standWEHide, standWEHideRect, true);
				
				if(tilesPerPick == 4){
					rect.y -= WALL_HEIGHT;
					Root.DrawImage (rect, standWEHide, standWEHideRect, true);
					
					rect.y += WALL_HEIGHT + WALL_SPACE_Y * factor;
					Root.DrawImage (rect, standWEHide, standWEHideRect, true);
					
					rect.y -= WALL_HEIGHT;
					Root.DrawImage (rect, standWEHide, standWEHideRect, true);
				}
			}else{
				Rect rect = new Rect (posX, posY, sizeSH, hSizeSH);
				Root.DrawImage (rect, standSHide, standSHideRect, true);
				
				if(tilesPerPick == 4){
					rect.y -= WALL_HEIGHT;
					Root.DrawImage (rect, standSHide, standSHideRect, true);
					
					rect.y += WALL_HEIGHT;
					rect.x += sizeSH;
					Root.DrawImage (rect, standSHide, standSHideRect, true);
					
					rect.y -= WALL_HEIGHT;
					Root.DrawImage (rect, standSHide, standSHideRect, true);
				}
			}
		}
		
		// The counts go to the seat views after the wall is drawn, so in immediate-mode GUI the
		// hands appear over it.
		if (southView != null) {
			southView.DrawDealing (dealtCards [0]);
		}
		if (westView != null) {
			westView.DrawDealing (dealtCards [1]);
		}
		if (northView != null) {
			northView.DrawDealing (dealtCards [2]);
		}
		if (eastView != null) {
			eastView.DrawDealing (dealtCards [3]);
		}
	}
}
