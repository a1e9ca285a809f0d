/*
 * Base panel that drives an Animator through two bools, "In" and "Out": opening sets only In,
 * closing clears both, overriding sets both and restoring sets only In again. A panel can be
 * covered by another, and UIUpdate, run each frame, restores it once the covering panel is no
 * longer open. UIUpdate also opens the panel on its first run when OpenByDefault is set.
 * Subclasses change the visuals through the UI* hooks, while the public methods keep m_Open and
 * OverriddenBy in step.
 */
using UnityEngine;

public class UITransition : MonoBehaviour {

    Animator An;
    bool Started;

    public bool OpenByDefault = false;

    private bool m_Open;

    public bool IsOpen
    {
        get
        {
            return m_Open;
        }
    }

    /// <summary>
    /// The panel currently covering this one; null when none is.
    /// </summary>
    private UITransition OverriddenBy;
    /// <summary>
    /// True only when open and not covered.
    /// </summary>
    public bool IsForeground
    {
        get {
            if (OverriddenBy != null) return false;
            return m_Open;
        }
    }

    /// <summary>
    /// A subclass can return false to clear the override without playing the restore visuals.
    /// </summary>
    protected virtual bool Restore()
    {
        return true;
    }

    protected virtual void UIIn()
    {
        An.SetBool("In", true);
        An.SetBool("Out", false);
    }

    protected virtual void UIClose()
    {
        An.SetBool("In", false);
        An.SetBool("Out", false);
    }

    protected virtual void UIOverride()
    {
        An.SetBool("In", true);
        An.SetBool("Out", true);
    }

    protected virtual void UIRestore()
    {
        An.SetBool("In", true);
        An.SetBool("Out", false);
    }

    /// <summary>
    /// Update calls this, so a subclass that declares its own Update must call it too.
    /// </summary>
    protected void UIUpdate()
    {
        // Runs once; Started becomes true even when OpenByDefault is false.
        if (!Started)
        {
            if (OpenByDefault) OpenUI();
            Started = true;
        }

        if(OverriddenBy != null && !OverriddenBy.IsOpen)
        {
            Debug.Log("Overriding UI Closed!");
            RestoreUI();
        }
    }

    // Update is called once per frame
    void Update () {
        UIUpdate();
    }

    /// <summary>
    /// Acts only while overridden: marks the panel closed and drops the override without any
    /// animation.
    /// </summary>
    public void CancelUI()
    {
        if(OverriddenBy != null)
        {
            m_Open = false;
            OverriddenBy = null;
        }
    }

    public void OpenUI()
    {
        // Activates the object before use, and fetches An on first need here and in CloseUI, since
        // either may run first.
        gameObject.SetActive(true);
        if (An == null) An = GetComponent<Animator>();

        UIIn();
        m_Open = true;
    }

    public void ToggleUI()
    {
        if (m_Open) CloseUI();
        else OpenUI();
    }

    protected void CloseUI()
    {
        if (An == null) An = GetComponent<Animator>();

        UIClose();
        m_Open = false;
    }

    /// <summary>
    /// Only records the covering panel and plays the override visuals; the caller opens that panel.
    /// </summary>
    protected void OverrideUI(UITransition T)
    {
        Debug.Log("Overriding..." + gameObject.name + " With " + T.gameObject.name);
        UIOverride();
        OverriddenBy = T;
    }

    public void RestoreUI()
    {
        if(Restore()) UIRestore();
        // The override is cleared whether or not Restore allowed the visuals.
        OverriddenBy = null;
    }

    virtual protected void TransitionComplete()
    {

    }

}
