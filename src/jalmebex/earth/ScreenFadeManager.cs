/*
 * A singleton that drives a full-screen fade renderer and a menu renderer through one shared
 * material color. DoFade sets that color directly and enables or disables both renderers depending
 * on whether alpha is above zero. The invisible flag makes renderers toggle only when visibility
 * changes. Paused saves the current color and clears the screen, and Resumed applies a color
 * handed back to it. FadeIn and FadeOut only set a goal and a per-second step, which Update2
 * advances and clamps.
 */
using UnityEngine;

namespace jalmebex.earth
{
  public class ScreenFadeManager : MonoBehaviour
  {
    //Singleton
    private static ScreenFadeManager _instance;

    public Color color = Color.black;
    private Material fadeMaterial = null;
    
    private float alpha = 1.0f;
    private float alphaGoal = 1.0f;
    private bool isFading = false;
    private float alphaStep = 1.0f;
    private bool invisible = false;
    private Renderer myRenderer;
    [SerializeField]
    private Renderer menuRenderer;

    private Color _colorPausedAt;

    public static ScreenFadeManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public bool Invisible
    {
        get
        {
            return invisible;
        }
    }

    public Color FadeColor
    {
        get
        {
            return fadeMaterial.color;
        }
    }

    

    private void Awake()
    {
      // Alpha starts at zero and both renderers start off, whatever color the inspector holds.
      color.a = 0f;
      myRenderer = GetComponent<Renderer>();
      myRenderer.enabled = false;
      menuRenderer.enabled = false;
      invisible = true;
      // Because this is the shared material, color changes reach every renderer that uses it.
      fadeMaterial = myRenderer.sharedMaterial;
      // A duplicate hides its renderers before its object is destroyed, because this check comes
      // after them.
      if (_instance != null)
      {
          DestroyImmediate(this.gameObject);
          return;
      }
      _instance = this;
      
    }

    private void Start()
    {
    }

    public Color Paused()
    {
        _colorPausedAt = fadeMaterial.color;
        DoFade(Color.clear);
        return _colorPausedAt;
    }

    public void Resumed(Color color)
    {
        DoFade( color );
    }

    public void Fade( Color fadeFrom, Color fadeTo, float fadeTime )
    {
    }

    public void FadeIn(float time)
    {
        alphaGoal = 1.0f;
        // The step is in alpha per second, so fading in from 0.25 over 0.5 s gives 1.5 per second.
        alphaStep = (alphaGoal - alpha) / time;
    }

    public void FadeOut( float time )
    {
        alphaGoal = 0.0f;
        alphaStep = (alphaGoal - alpha) / time;
    }

    public void DoFade(Color _color, bool dontFadeMenu = false)
    {
        fadeMaterial.color = _color;
        if (_color.a <= 0.0f)
        {
            if(!invisible)
            {
                myRenderer.enabled = false;
                menuRenderer.enabled = false;
                invisible = true;
            }
        }
        else
        {
            if (invisible)
            {
                    myRenderer.enabled = true;
                    // dontFadeMenu keeps the menu renderer off while the fade renderer becomes
                    // visible.
                    if (!dontFadeMenu)
                    {
                        menuRenderer.enabled = true;
                    }
                    invisible = false;
            }
        }
    }

    public void OverRideFade( Color _color )
    {
    	// Overrides are ignored while the game menu is showing.
    	if( !GameMenu.isShowing )
    	{
        	DoFade(_color);
    	}
    }

    private void Update2()
    {
        float alphaOld = alpha;
        alpha += alphaStep * Time.deltaTime;

        // Clamps alpha to the goal from whichever side the step approaches it.
        if (alphaStep > 0.0f && alpha > alphaGoal)
        {
            alpha = alphaGoal;
        }

        if (alphaStep < 0.0f && alpha < alphaGoal)
        {
            alpha = alphaGoal;
        }

        if (alphaOld != alpha)
        {
            if(alpha > 0.0f)
            {
                if (invisible)
                {
                    myRenderer.enabled = true;
                    menuRenderer.enabled = true;
                    invisible = false;
                }
                color.a = alpha;
                
                fadeMaterial.color = color;
            }
            else
            {
                if(!invisible)
                {
                    myRenderer.enabled = false;
                    menuRenderer.enabled = false;
                    invisible = true;
                }
            }
        }
    }

  }
}
