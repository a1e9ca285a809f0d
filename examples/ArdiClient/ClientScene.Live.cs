using UnityEngine;

public partial class ClientScene
{
	// What a scene sets in the Inspector for live values (docs/SCENE.md 2, 5.11): the data service shows its
	// state on the server button's Animator, and the overlay's IconList has an alarm clip to play.
	void BuildLive()
	{
		Data.ButtonAnimator = Server.ButtonAnimator;
		AudioClip Alarm = new AudioClip();
		Alarm.name = "Alarm";
		Alarm.length = 2.0f;
		Element.Info.GetComponent<IconList>().AudioPlayer.clip = Alarm;
	}
}
