/*
 * Plays a GAF movie, regular or baked, and loads the next scene when it ends. The end is detected
 * as the clip having been seen playing and then stopping; a baked clip is started here once it has
 * loaded. proceedToNextScene loads nextScene, or sceneOverride once if that is set.
 */
using UnityEngine;
using GAF.Core;

public class GAFVideo : MonoBehaviour {

	public static GAFVideo instance;
	
	private GAFMovieClip gafMovie;
	private GAFBakedMovieClip gafBakedMovie;
	
	private bool _isPlaying;
	
	public string nextScene;
    public static string sceneOverride = string.Empty;	
	private bool _inTransition;
	
    void Awake()
    {
		instance = this;
		gafMovie = GetComponent<GAFMovieClip>();

		if (!gafMovie)
		{
			gafBakedMovie = GetComponent<GAFBakedMovieClip>();
		}
    }

	void Start()
    {
		Time.timeScale = 1f;
		
		_inTransition = false;
		_isPlaying = false;
	}

    void Update()
    {
		var isFinished = false;
		
		if (gafMovie)
		{
			if(gafMovie.isLoaded)
			{
				Debug.Log("movie loaded");
			}
			
			if(_isPlaying && !gafMovie.isPlaying()) 
			{
	            isFinished = true;
			}
			else if(gafMovie.isPlaying())
			{
				_isPlaying = true;
			}
		}
		
		else if (gafBakedMovie)
		{
			Debug.Log(gafBakedMovie.isLoaded);
			if(gafBakedMovie.isLoaded && !_isPlaying)
			{
				gafBakedMovie.play();
				_isPlaying = true;
			}
			
			if(_isPlaying && !gafBakedMovie.isPlaying()) 
			{
	            isFinished = true;
			}
		}
		
		if(isFinished)
		{
			_isPlaying = false;
			proceedToNextScene();
		}
    }

    public void proceedToNextScene()
    {
		// The guard flag is set before the empty-scene check, so when nextScene is empty, later
		// calls also do nothing.
		if (_inTransition) return;
		_inTransition = true;
		
		if (nextScene == string.Empty) return;
		
		if (sceneOverride != string.Empty)
		{
			nextScene = sceneOverride;
		    // Cleared so the override applies to one load only.
		    sceneOverride = string.Empty;
		}
		
		TransitionController.seeTransition = false;
		Application.LoadLevel(nextScene);
	}
}
