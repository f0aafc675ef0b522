using UnityEngine;

/// <summary>
/// Draws a 100-pixel guide grid, white vertical and yellow horizontal lines, then one image placed
/// at reference point 300,300.
/// </summary>
public class TestView : MonoBehaviour
{
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	void OnGUI(){
		// 纵向
		for(int v = 100;v < Screen.width;v+=100){
			Root.DrawVerticalLine(v,Color.white);
		}
		// 横向
		for (int h = 100; h < Screen.height; h += 100)
		{
			Root.DrawHorizontalLine(h,Color.yellow);
		}
		// 图片
		Vector2 screenPoint = Root.RecoverPointAspect(new Vector2(300,300));
		Texture2D img = Root.LoadImage("ai_1");
		Rect imgRect = new Rect (screenPoint.x, screenPoint.y, img.width, img.height);

		Root.DrawImageRotate90(this, imgRect, img, new Rect(0,0, 1,1));
	}
}
