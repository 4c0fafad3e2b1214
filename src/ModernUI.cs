using Assets.Scripts.Common.Etc;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The screen fader: a black quad whose alpha runs between 0 (scene visible) and 1 (covered).
/// </summary>
public class ModernUI : Singleton<ModernUI> 
{
    public bool isFaded
    {
        // Exact comparison; only SetFaded(true) or the end of FadeIn sets alpha to exactly 1.
        get { return fadeRenderer.material.GetColor("_Color").a == 1; }
    }

    public const float FADE_SPEED = 2.5f;

    /// <summary>
    /// Set while a scene loads behind the covered screen; cleared when the screen is revealed.
    /// </summary>
    public bool showLoadingText;

    Shader sh;
    public MeshRenderer fadeRenderer;

    public void SetFaded(bool faded) {
        // Unfading does not deactivate the renderer; only the end of FadeOut does.
        if(faded) fadeRenderer.gameObject.SetActive(true);
        fadeRenderer.material.SetColor("_Color", new Color(0f, 0f, 0f, faded ? 1: 0));    
    }

    public void SetFadeAmount(float amount)
    {
        fadeRenderer.gameObject.SetActive(true);
        fadeRenderer.material.SetColor("_Color", new Color(0f, 0f, 0f, amount));
    }

    /// <summary>
    /// toBlack covers the screen, false reveals the scene; onComplete runs when the fade ends.
    /// </summary>
    public void StartFade(bool toBlack, Action onComplete)
    {
        if (!toBlack)
            showLoadingText = false;
        StartFade(toBlack ? FadeType.IN : FadeType.OUT, onComplete == null ? null : new Callback(onComplete));
    }

    public void StartFade(FadeType type, Callback callback = null)
    {
        // Any type other than OUT fades in, toward black.
        StartCoroutine(type == FadeType.OUT ? FadeOut(callback) : FadeIn(callback));
    }

    private IEnumerator FadeIn(Callback callback)
    {
        fadeRenderer.gameObject.SetActive(true);
        float alpha = 0f;
        while (true) {
            if(alpha < 1f) {
                fadeRenderer.material.SetColor("_Color", new Color(0f, 0f, 0f, alpha));
                yield return null;
            } else {
                fadeRenderer.material.SetColor("_Color", new Color(0f, 0f, 0f, 1f));
                if(callback != null) callback();
                yield break;
            }
            // At 2.5 per second a full fade takes about 0.4 s; the last frame is forced to exactly
            // 1.
            alpha += Time.deltaTime * FADE_SPEED;
        }
    }

    private IEnumerator FadeOut(Callback callback)
    {
        fadeRenderer.gameObject.SetActive(true);
        float alpha = 1f;
        while (true) {
            if(alpha > 0f) {
                fadeRenderer.material.SetColor("_Color", new Color(0f, 0f, 0f, alpha));
                yield return null;
            } else {
                fadeRenderer.gameObject.SetActive(false);
                if(callback != null) callback();
                yield break;
            }
            alpha -= Time.deltaTime * FADE_SPEED;
        }
    }

    
}
