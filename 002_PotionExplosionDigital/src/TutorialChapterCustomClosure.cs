/*
 * Base asset for tutorial chapter closure rules: subclasses wire up interaction events in
 * Initialize, report readiness through CanCloseChapter and invoke the CloseChapter callback when
 * their condition is met. By default it never delays graphic events and reports each as completed.
 */
using UnityEngine;

public abstract class TutorialChapterCustomClosure : ScriptableObject {

    protected bool activated;
    public System.Action CloseChapter;

    public abstract void Initialize(PEXGameplayInteractions iHub, PEXGameplayGraphic graphic, GenericPopup tutorialPopup);
    public abstract bool CanCloseChapter();

    public virtual void Activate() {
        activated = true;
    }

    public virtual void DeActivate() {
        activated = false;
    }

    public virtual void UpdateWithCause(LSA.Logic.GenericInfrastructure.Cause c, int causeQueueSize) { }

    public virtual bool ShouldWaitPEXGECompletion(PEXGraphicEvent pexge = null) {
        return false;
    }

    public virtual bool PEXGECompleted(PEXGraphicEvent pexge = null) {
        return true;
    }

    /// <summary>
    /// Creates a copy of the beacon prefab under parent with unit scale, the beacon's z rotation
    /// and its local position.
    /// </summary>
    protected RectTransform initBeacon(TutorialChapterData.InteractionBeacon b, RectTransform parent) {
        RectTransform inst = Instantiate<RectTransform>(b.beacon);
        inst.SetParent(parent);
        inst.localScale = Vector3.one;
        inst.localEulerAngles = new Vector3(0f, 0f, b.zEulerAngle);
        inst.localPosition = b.position;
        return inst;
    }

}
