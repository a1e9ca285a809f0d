using UnityEngine;

/// <summary>
/// A class containing all of the images used for Reporter's GUI
/// </summary>
[System.Serializable]
public class Images 
{
	
	/// <summary>
	/// Used for the clear button
	/// </summary>
	public Texture2D clearImage;
	
	/// <summary>
	/// Used for the collapse button
	/// </summary>
	public Texture2D collapseImage;
	
	/// <summary>
	/// Used for the clear on new scene button
	/// </summary>
	public Texture2D clearOnNewSceneImage;
	
	/// <summary>
	/// Used for the time button
	/// </summary>
	public Texture2D showTimeImage;
	
	/// <summary>
	/// Used for the scene button
	/// </summary>
	public Texture2D showSceneImage;
	
	/// <summary>
	/// Used for the user button
	/// </summary>
	public Texture2D userImage;
	
	/// <summary>
	/// Used for the memory button
	/// </summary>
	public Texture2D showMemoryImage;
	
	/// <summary>
	/// Used for the software button
	/// </summary>
	public Texture2D softwareImage;
	
	/// <summary>
	/// Used for the date button
	/// </summary>
	public Texture2D dateImage;
	
	/// <summary>
	/// Used for the show fps button
	/// </summary>
	public Texture2D showFpsImage;
	
	/// <summary>
	/// Used for the show graph button
	/// </summary>
	public Texture2D showGraphImage;
	
	/// <summary>
	/// Used for the graph image
	/// </summary>
	public Texture2D graphImage;
	
	/// <summary>
	/// Used for the info button at the bottom left
	/// </summary>
	public Texture2D infoImage;
	
	/// <summary>
	/// Used for the search button
	/// </summary>
	public Texture2D searchImage;
	
	/// <summary>
	/// Used for the close button
	/// </summary>
	public Texture2D closeImage;
	
	/// <summary>
	/// Used for the built from button
	/// </summary>
	public Texture2D buildFromImage;
	
	/// <summary>
	/// Used for the system info button
	/// </summary>
	public Texture2D systemInfoImage;
	
	/// <summary>
	/// Used for the graphcs info button
	/// </summary>
	public Texture2D graphicsInfoImage;
	
	/// <summary>
	/// Used for the back buttons
	/// </summary>
	public Texture2D backImage;
	
	/// <summary>
	/// Used for the camera button
	/// </summary>
	public Texture2D cameraImage;
	
	/// <summary>
	/// Used for the log type button
	/// </summary>
	public Texture2D logImage;
	
	/// <summary>
	/// Used for the warning type button
	/// </summary>
	public Texture2D warningImage;
	
	/// <summary>
	/// Used for the error type button
	/// </summary>
	public Texture2D errorImage;
	
	/// <summary>
	/// Used for the bar below the graph and fps
	/// </summary>
	public Texture2D barImage;
	
	/// <summary>
	/// Used for the active butttons
	/// </summary>
	public Texture2D button_activeImage;
	
	/// <summary>
	/// Used for the logs that show
	/// </summary>
	public Texture2D even_logImage;
	
	/// <summary>
	/// Used for the every other log
	/// </summary>
	public Texture2D odd_logImage;
	
	/// <summary>
	/// The image that appears around selected logs
	/// </summary>
	public Texture2D selectedImage;
	
	/// <summary>
	/// The GUI Skin used to create the background for the collapsed and uncollapsed logs parts
	/// </summary>
	public GUISkin reporterScrollerSkin;
}
