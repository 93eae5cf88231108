/*
 * Holds an ad's link and image address, downloads the image with WWW in a coroutine and, if the
 * download succeeds, puts the texture on this object's renderer material. Init sets imageUrl, and
 * Load reads it, so Init must run before Load.
 */
using UnityEngine;
using System.Collections;


public class AdUnit : MonoBehaviour {
    [SerializeField]
    public string url;
    [SerializeField]
    public string imageUrl;
    [SerializeField]
    public Texture2D image;
    [SerializeField]
    public string urlScheme;
    [SerializeField]
    public string packageName; 

    public void Init(string url, string imageUrl)
    {
        this.url = url;
        this.imageUrl = imageUrl; 
    }

    public void Load()
    {
        WWW www = new WWW(imageUrl);

        if (www.error != null) 
        { 
            Debug.Log("WWW ERROR");
        }
        StartCoroutine(LoadImage(www));
    }

    private IEnumerator LoadImage(WWW www) 
    {
        // Suspends until the download has finished, so the error check and texture below see the
        // final result.
        yield return www;

        if ( www != null && www.error == null)
        {
            image = www.texture;
            GetComponent<Renderer>().material.mainTexture = image;
        }
    }
}
