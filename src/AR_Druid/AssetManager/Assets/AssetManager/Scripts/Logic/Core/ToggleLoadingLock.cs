/*
 * Lock button for a 2D element. Toggle flips Locked and swaps between the lock and unlock sprites.
 * It tints the parent's background reddish when locked and bluish when unlocked, then tells the
 * element to toggle its loading lock.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleLoadingLock : MonoBehaviour {

    public AR2DElement element;

    public bool Locked = false;
    public Sprite LockImage;
    public Sprite UnlockImage;

    /// <summary>
    /// Applies the locked sprite and tint only; Locked is unchanged and the element is not told.
    /// </summary>
    public void LockedByDefault()
    {
        Image I = GetComponent<Image>();
        I.sprite = LockImage;

        Image I2 = gameObject.transform.parent.gameObject.GetComponent<Image>();
        I2.color = new Color(1f, 0.9f, 0.9f, 0.44f);
    }

    public void Toggle()
    {
        Image I = GetComponent<Image>();

        if (!Locked)
        {
            Locked = true;
            I.sprite = LockImage;

            Image I2 = gameObject.transform.parent.gameObject.GetComponent<Image>();
            I2.color = new Color(1f, 0.9f, 0.9f, 0.44f);
        }
        else
        {
            Locked = false;
            I.sprite = UnlockImage;

            Image I2 = gameObject.transform.parent.gameObject.GetComponent<Image>();
            I2.color = new Color(0.9f, 1f, 1f, 0.44f);
        }

        // The element is told to toggle, not given the new value, so it matches Locked only if
        // both started in the same state.
        element.ToggleLoadingLock();
    }
}
