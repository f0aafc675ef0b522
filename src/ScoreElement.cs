/// <summary>
/// Holds one scoring item of a winning hand and saves or loads it through Root, under keys built
/// from a header and the item's position.
/// </summary>
public class ScoreElement
{
	public string name;
	public string name_en;
	public HKMahjongScoring id;
	public int point;
	public int param;


	public ScoreElement()
	{

	}

	public void Save(string header, int subscript)
	{
		// The header "h" with subscript 2 gives keys such as "hscoreElemen_2_point"; param and
		// name_en are neither saved nor loaded.
		header += "scoreElemen_"+subscript+"_";
		Root.WriteInt(header + "id", (int)id);
		Root.WriteString(header + "name", name);
		Root.WriteInt(header + "point", point);
	}

	public static ScoreElement Load(string header, int subscript)
	{
		header += "scoreElemen_" + subscript + "_";
		ScoreElement element = new ScoreElement();
		element.id = (HKMahjongScoring)Root.ReadInt(header + "id");
		element.name = Root.ReadString(header + "name");
		element.point = Root.ReadInt(header + "point");
		return element;
	}

	public void print(){
		UnityEngine.MonoBehaviour.print("ScoreElement:id="+id + ",name="+ScoreView.HKMJScores[id] + ",point="+point);
	}
}
