/*
 * Loads images from URLs into UI Image components, caching each sprite under the URL it was
 * requested with. A later request for a cached URL is assigned at once without downloading. Add
 * starts one coroutine per request, so two requests for the same uncached URL both download, and
 * the later one overwrites the cache entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class WebSpriteLoader : MonoBehaviour {

    /// <summary>
    /// Keyed by the URL as passed, before spaces are encoded.
    /// </summary>
    Dictionary<string, Sprite> WebSpriteCache = new Dictionary<string, Sprite>();

    IEnumerator FindTexture(Image Sprite, string URL) {

        if(WebSpriteCache.ContainsKey(URL))
        {
            Sprite.sprite = WebSpriteCache[URL];
            yield break;
        }

        // Only spaces are encoded; other characters are sent as given.
        string URx = URL.Replace(" ", "%20");

        WWW www = new WWW(URx);
        yield return www;

        // On failure the Image keeps its current sprite and nothing is cached.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Couldn't Download Texture - " + URL + " - " + www.error);   
            yield break;
        }

        var tex = www.texture;
        tex.filterMode = FilterMode.Trilinear;
        tex.anisoLevel = 0;

        // The sprite spans the whole texture, with its pivot at the bottom-left corner.
        Sprite.sprite = UnityEngine.Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
        WebSpriteCache[URL] = Sprite.sprite;

        yield break;
    }

    public void Add(Image Sprite, string URL) {
        StartCoroutine(FindTexture(Sprite, URL));
    }   
}
