/*
 * Drives an animated sign that shows a player's coat of arms, an active potion, the winner, and a
 * row of token cockades. Its properties are thin wrappers over Animator parameters ("potion_mode",
 * "count", "win", "result"). The cockade methods keep RemainingTokens and the visible cockades in
 * step. Init derives the starting count from which cockades are active and runs lazily before any
 * token method.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MetalSignGraphic : MonoBehaviour
{

    public TextMeshProUGUI winnerLabel;
    public Image avatar;
    public Animator tokenPostAnima;
    public Image activatedPotionImage;
    private int potion;
    public RectTransform[] cockades;

    public int ActivePotion
    {
        get { return potion; }
        // Only a change of value acts. Going from 0 to a potion sets that potion's icon and
        // switches potion_mode on. Going from a non-zero potion to anything else, for example 2 to
        // 3, switches potion_mode off and leaves the icon unchanged.
        set
        {
            if (potion != value && potion == 0)
            {
                this.activatedPotionImage.sprite = DataManager.GraphicResources.PotionTypeIcon(value, true);
                this.tokenPostAnima.SetBool("potion_mode", true);
            }
            else if (potion != value && potion != 0)
            {
                this.tokenPostAnima.SetBool("potion_mode", false);
            }

            potion = value;
        }
    }
    public bool IsCounting
    {
        get { return this.tokenPostAnima.GetBool("count"); }
        set { this.tokenPostAnima.SetBool("count", value); }
    }

    public bool IsWinDisplayMode
    {
        get { return this.tokenPostAnima.GetBool("win"); }
        set { this.tokenPostAnima.SetBool("win", value); }
    }

    public int GameOverResult
    {
        get{return this.tokenPostAnima.GetInteger("result");}
        set { this.tokenPostAnima.SetInteger("result",value); }
    }

    public bool IsCloudStateActive
    {
        get
        {
            // Reads layer 0 only. Any state whose short name is not "idle" counts as active.
            int currentStateHash = this.tokenPostAnima.GetCurrentAnimatorStateInfo(0).shortNameHash;
            return (currentStateHash != Animator.StringToHash("idle"));
        }
    }

    public int RemainingTokens
    {
        get;
        private set;
    }

    private bool initDone;

    /// <summary>
    /// RemainingTokens becomes one more than the index of the last active cockade, e.g. cockades
    /// 0..2 active gives 3. Runs only once.
    /// </summary>
    public void Init()
    {
        if (!initDone)
        {
            for (int i = 0; i < cockades.Length; i++)
            {
                // A later active cockade overwrites the count, so gaps do not matter. For example,
                // active cockades 0 and 2 give 3. With none active, the count stays at its
                // previous value.
                if (cockades[i].gameObject.activeSelf)
                {
                    this.RemainingTokens = i + 1;
                }
            }

            initDone = true;
        }
    }

    public void UpdateRemainingTokens(int remainingTokens)
    {
        if (!initDone)
        {
            Init();
        }

        // Negative input is clamped to 0, which hides every cockade.
        remainingTokens = Mathf.Max(remainingTokens, 0);

        // Only cockades at or above the new count are hidden, and lower ones are not re-shown. For
        // example, 5 cockades with remainingTokens 2 hides indices 2, 3 and 4, while a value of 5
        // or more hides none.
        for (int i = remainingTokens; i < cockades.Length; i++)
        {
            cockades[i].gameObject.SetActive(false);
        }

        this.RemainingTokens = remainingTokens;
    }


    public void ResetRemainingTokens()
    {
        if (!initDone)
        {
            Init();
        }

        // Re-shows every cockade but leaves RemainingTokens unchanged.
        for (int i = 0; i < cockades.Length; i++)
        {
            cockades[i].gameObject.SetActive(true);

        }
    }

    public RectTransform GetAndHideNextToken()
    {
        if (!initDone)
        {
            Init();
        }

        if (this.RemainingTokens <= 0)
        {
            return null;
        }

        // Example: with RemainingTokens 3, cockade 2 is copied and hidden. RemainingTokens is not
        // decreased, so the caller updates it through UpdateRemainingTokens.
        int index = this.RemainingTokens - 1;
        // The copy is parented and placed at the original's spot so it can be animated away while
        // the original stays hidden. The caller owns the returned object.
        RectTransform tokenCopy = Instantiate<RectTransform>(cockades[index]);
        tokenCopy.gameObject.SetActive(true);
        tokenCopy.SetParent(cockades[index].parent);
        tokenCopy.localScale = Vector3.one;
        tokenCopy.position = cockades[index].position;

        cockades[index].gameObject.SetActive(false);

        return tokenCopy;
    }

    public void SetDisplayedCoatOfArms(CoatOfArms coa, string cacheId)
    {
        // Custom arms are looked up by cache id here, whereas SetWinner uses a local player id.
        if (coa == CoatOfArms.custom)
        {
            this.avatar.sprite = DataManager.GraphicResources.GetCustomCoatOfArmsImage(cacheId, true);
        }
        else
        {
            this.avatar.sprite = DataManager.GraphicResources.GetCoatOfArmsImage(coa, null);
        }
    }

    public void SetWinner(string winnerName, CoatOfArms coa, int localId)
    {
        // A null name leaves the current label text in place.
        if (this.winnerLabel != null && winnerName != null)
        {
            this.winnerLabel.text = winnerName;
        }

        if (coa == CoatOfArms.custom)
        {
            this.avatar.sprite = DataManager.GraphicResources.GetCustomCoatOfArmsImage(localId);
        }
        else
        {
            this.avatar.sprite = DataManager.GraphicResources.GetCoatOfArmsImage(coa, null);
        }
    }

}
