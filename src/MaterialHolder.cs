/*
 * Switches a renderer's shared material between day and night and plays a short blink through the
 * _WaveScale shader value. Awake caches the renderer and sets _ColorScale on the day material to
 * 1. Blink starts a coroutine guarded by _lock, so calls during a blink are ignored.
 */
using System.Collections;
using UnityEngine;
using Assets.Scripts.Level;

public class MaterialHolder : MonoBehaviour 
{
    private Renderer rend;
    public Material materialDay;
    public Material materialNight;
	bool _lock;

    void Start() {
        _lock = false;
    }

    void Awake()
    {
        rend = gameObject.GetComponent<Renderer>();
        materialDay.SetFloat("_ColorScale", 1f);
    }

    public void SetMaterial(LevelMode levelMode)
    {
        Material mat;
        switch (levelMode)
        {
            case LevelMode.Day:
                mat = materialDay;
                break;
            case LevelMode.Night:
                mat = materialNight;
                break;
            default:
                mat = materialDay;
                break;
        }

        // Unknown modes fall back to day, and a missing material leaves the current one in place.
        if (mat != null)
        {
            rend.sharedMaterial = mat;
        }        
    }

    public void Blink()
    {
        if (_lock) return;
        StartCoroutine(ShowBlink());
    }

    IEnumerator ShowBlink()
    {
        _lock = true;
        float time = 0;
        float duration = 0.1f;
        // Renderer.material gives this renderer its own material instance, so the blink leaves
        // other users of the shared material untouched.
        var mat = rend.material;
        mat.SetFloat("_WaveScale", 1);
        yield return null;
        // Runs two cycles in which _WaveScale falls from 1 toward 0 over 0.1 s and rises back,
        // then it is restored to 1.
        while (time < duration)
        {
            mat.SetFloat("_WaveScale", 1 - time / duration);
            time += Time.deltaTime;
            yield return null;
        }
        while (time > 0)
        {
            mat.SetFloat("_WaveScale", 1 - time / duration);
            time -= Time.deltaTime;
            yield return null;
        }
        while (time < duration)
        {
            mat.SetFloat("_WaveScale", 1 - time / duration);
            time += Time.deltaTime;
            yield return null;
        }
        while (time > 0)
        {
            mat.SetFloat("_WaveScale", 1 - time / duration);
            time -= Time.deltaTime;
            yield return null;
        }

        mat.SetFloat("_WaveScale", 1);
        _lock = false;
    }
}
