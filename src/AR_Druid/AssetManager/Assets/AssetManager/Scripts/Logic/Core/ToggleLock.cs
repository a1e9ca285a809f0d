/*
 * Lock button that flips Locked and swaps between the lock and unlock sprites. It tints the
 * parent's background reddish when locked and bluish when unlocked, at alpha 0.95. After each
 * toggle it passes LockID, the new state and RootGO to MultiTagger.Lock.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleLock : MonoBehaviour {

    public bool Locked = false;
    public Sprite LockImage;
    public Sprite UnlockImage;

    public int LockID;

    public GameObject RootGO;
    /// <summary>
    /// Sets the locked visuals only; Locked is unchanged and MultiTagger is not called.
    /// </summary>
    public void LockedByDefault()
    {
        Image I = GetComponent<Image>();
        I.sprite = LockImage;

        Image I2 = gameObject.transform.parent.gameObject.GetComponent<Image>();
        I2.color = new Color(1f, 0.9f, 0.9f, 0.95f);
    }

    public void Toggle()
    {
        Image I = GetComponent<Image>();

        if (!Locked)
        {
            Locked = true;
            I.sprite = LockImage;

            Image I2 = gameObject.transform.parent.gameObject.GetComponent<Image>();
            I2.color = new Color(1f, 0.9f, 0.9f, 0.95f);
        }
        else
        {
            Locked = false;
            I.sprite = UnlockImage;

            Image I2 = gameObject.transform.parent.gameObject.GetComponent<Image>();
            I2.color = new Color(0.9f, 1f, 1f, 0.95f);
        }

        // Passes the new state explicitly, so the receiver gets the value shown on the button.
        MultiTagger.Lock(LockID, Locked, RootGO);
    }
}
