/*
 * Shows a post with a row of cockade tokens, a sign for the active potion and a winner avatar. The
 * token count starts from the active cockades counted by Init. UpdateRemainingTokens sets it and
 * hides the cockades above it. GetAndHideNextToken gives out a copy of the top cockade and hides
 * the original, or spawns a new one once none remain. A count of zero switches on the animator's
 * last round state.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TokensPostGraphic : MonoBehaviour {
    public Image winnerAvatar;
    public Animator tokenPostAnima;
    public Image activatedPotionImage;
    int potion;

    /// <summary>
    /// Set by the animator callback that Init registers; AnimateAvatarChange waits until it becomes
    /// true.
    /// </summary>
    bool changeAvatarGuard = false;
    public RectTransform[] cockades;
    public RectTransform cockadeRef;
    public RectTransform onTheFlyTokenTakeOff;

    readonly int pHashPotionMode = Animator.StringToHash("potion_mode");
    readonly int pStateHashIdle = Animator.StringToHash("idle");
    readonly int pHashLastRound = Animator.StringToHash("last_round");
    readonly int pHashUpdateAvatar = Animator.StringToHash("update");

    bool initDone = false;

    int RemainingValue{
        set {

        }
    }

    public int ActivePotion {
        get {
            return potion;
        }
        set {
            // From 0 to another value, the icon is set and potion mode turned on. Between two
            // different values, potion mode is turned off without a new icon, so 2 to 3 behaves
            // like 2 to 0. Any change plays the sign sound; setting the same value does nothing.
            if (potion != value && potion == 0) {
                activatedPotionImage.sprite = DataManager.GraphicResources.PotionTypeIcon(value, true);
                tokenPostAnima.SetBool (pHashPotionMode, true);
                PEXGameplayAudio.Instance.PlayMetalSignUpdate();
            } else
            if (potion != value && potion != 0) {
                tokenPostAnima.SetBool (pHashPotionMode, false);
                PEXGameplayAudio.Instance.PlayMetalSignUpdate();
            }
            potion = value;
        }
    }

    public bool IsCloudStateActive {
        get {
            // True whenever layer 0 is in any state other than "idle".
            return tokenPostAnima.GetCurrentAnimatorStateInfo (0).shortNameHash != pStateHashIdle;
        }
    }

    public int RemainingTokens {
        get;
        private set;
    }

    /// <summary>
    /// The token count is one more than the index of the last active cockade, e.g. cockades 0 to 3
    /// active gives 4. The callback is added on every call, so repeated calls stack handlers.
    /// </summary>
    public void Init() {
        if (!initDone)
        {
            for (int i = 0; i < cockades.Length; i++)
            {
                if (cockades[i].gameObject.activeSelf)
                {
                    RemainingTokens = i + 1;
                }
            }

            initDone = true;
        }

        tokenPostAnima.GetComponent<AnimationCallbackListener>().MarkOccurred += () =>
        {
            changeAvatarGuard = true;
        };
    }

    public void UpdateRemainingTokens(int remainingTokens, int remainingValue, bool updateText = true)
    {
        if (!initDone) { Init(); }
        if (updateText)
        {
            RemainingValue = remainingValue;
        }
        
        // Negative counts become 0. Cockades from the count upward are hidden and lower ones are
        // never re-shown: a count of 2 with 5 cockades hides 2 to 4.
        remainingTokens = Mathf.Max(remainingTokens, 0);
        for (int i = remainingTokens; i < cockades.Length; i++)
        {
            cockades[i].gameObject.SetActive(false);
        }

        RemainingTokens = remainingTokens;

        tryStartLastTurnState();
    }

    public RectTransform GetAndHideNextToken()
    {
        if (!initDone) { Init(); }
        
        
        if (RemainingTokens <= 0)
        {
            // With no tokens left, a new cockade from cockadeRef starts at onTheFlyTokenTakeOff
            // under the cockades' parent.
            RectTransform nextTokenInstance = Instantiate(cockadeRef) as RectTransform;
            nextTokenInstance.gameObject.SetActive(true);
            nextTokenInstance.SetParent(cockades[0].parent);
            nextTokenInstance.localScale = Vector3.one;
            nextTokenInstance.position = onTheFlyTokenTakeOff.position;
            return nextTokenInstance;
        }

        // The top token is at count minus one. RemainingTokens is not lowered here; callers lower
        // it through UpdateRemainingTokens.
        int nextToken = RemainingTokens - 1;

        RectTransform nextTokenControl = Instantiate(cockades[nextToken]) as RectTransform;
        nextTokenControl.gameObject.SetActive(true);
        nextTokenControl.SetParent(cockades[nextToken].parent);
        nextTokenControl.localScale = Vector3.one;
        nextTokenControl.position = cockades[nextToken].position;
        
        cockades[nextToken].gameObject.SetActive(false);

        tryStartLastTurnState();

        return nextTokenControl;
    }

    private void tryStartLastTurnState()
    {
        if (RemainingTokens == 0 && !tokenPostAnima.GetBool(pHashLastRound))
        {
            tokenPostAnima.SetBool(pHashLastRound, true);
        }
    }

    /// <summary>
    /// The sprite changes only once the animator's mark callback fires mid-animation. It needs Init
    /// to have registered that callback, or the loop never ends.
    /// </summary>
    public IEnumerator AnimateAvatarChange(Sprite nextAvatar) {
        PEXGameplayAudio.Instance.PlayMetalSignUpdate();
        changeAvatarGuard = false;
        tokenPostAnima.SetTrigger(pHashUpdateAvatar);
        while (!changeAvatarGuard) {
            yield return null;
        }
        winnerAvatar.sprite = nextAvatar;
    }
}
