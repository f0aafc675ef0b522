/*
 * Settings screen for choosing one of six themes from a single sprite strip, drawn over the base
 * panel; the stored theme slice uses the highlighted strip. A tap on a slice writes its index to
 * the "theme" setting, and the next GUI pass highlights it.
 */
using UnityEngine;

public class SettingThemeView : SettingItemView
{
	const int NUM_THEMES = 6;
	private Rect[] rectThemes = new Rect[NUM_THEMES];
    static Vector2[] posItems = new Vector2[] { new Vector2(50f,123f), new Vector2(300f,123f), new Vector2(550f,123f),
        new Vector2(50f,314f), new Vector2(300f,314f), new Vector2(550f,314f),
    };
	

	public SettingThemeView() {
	}


	public void OnGUI() {
		base.OnGUI ();

        Root.DrawImage(Root.LoadImage("settingsCont_2"));

		int localIndex = Root.ReadInt ("theme");
		Texture2D others = Root.LoadImage ("settingsCont_2b");
		// Both operands are integers, so a 1200-wide strip gives 200 per slice and any remainder
		// is dropped.
		float textureStep = others.width / NUM_THEMES;
		float textureStepUV = 1.0f / NUM_THEMES;
		Texture2D selected = Root.LoadImage("settingsCont_2b_2");
		for(int i=0;i<NUM_THEMES;i++) {
			// Item offsets are reference values scaled like images, then placed relative to the
			// panel set by base.OnGUI.
			Vector2 origin = posPanel+Root.ConvertSizeAspect(posItems[i]);
            Rect pos = new Rect(origin.x, origin.y, textureStep, others.height);
			// The UV rectangle selects slice i of the strip, e.g. slice 2 starts at u = 2/6.
			Rect posUV = new Rect (textureStepUV * i, 0, textureStepUV, 1);
			if ( localIndex == i ) {
				rectThemes[i] = Root.DrawImage (pos, selected, posUV, true);
			} else {
				rectThemes[i] = Root.DrawImage (pos, others, posUV, true);
			}
		}
	}

    public override void ReleasedExt(Vector2 position) {
        for(int i=0;i<NUM_THEMES;i++)
            if(rectThemes[i].Contains(position)) {
                Root.ClickSound();
                Root.WriteInt("theme",i);
                return;
            }
    }
}
