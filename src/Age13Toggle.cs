/*
 * Runs a two-button age choice where each button's Collider flag doubles as its selected state: a
 * disabled collider means the button is selected and can't be clicked again, and its "Selected"
 * child shows instead of "Unselected". OnEnable resets both buttons and then toggles them so the
 * under-13 button starts selected. ToggleAge13 flips both buttons at once, so the two stay
 * opposite as long as they start opposite.
 */
using UnityEngine;

public class Age13Toggle : MonoBehaviour
{
    [SerializeField]
    private GameObject over13Button, under13Button;

    public void OnEnable()
    {
        SetInitialConditions();
    }

    public void ToggleAge13()
    {
        ToggleOver13();
        ToggleUnder13();
    }

    private void SetInitialConditions()
    {
        this.over13Button.GetComponent<Collider>().enabled = true;
        this.over13Button.transform.FindChild("Selected").gameObject.SetActive(false);
        this.over13Button.transform.FindChild("Unselected").gameObject.SetActive(true);

        this.under13Button.GetComponent<Collider>().enabled = true;
        this.under13Button.transform.FindChild("Selected").gameObject.SetActive(false);
        this.under13Button.transform.FindChild("Unselected").gameObject.SetActive(true);

        // Net effect: over-13 is flipped twice (selected, then back to unselected with its
        // collider on) and under-13 once, so under-13 ends selected with its collider off.
        ToggleOver13();
        ToggleAge13();
    }

    private void ToggleUnder13()
    {
        if(this.under13Button.GetComponent<Collider>().enabled)
        {
            this.under13Button.GetComponent<Collider>().enabled = false;
            this.under13Button.transform.FindChild("Selected").gameObject.SetActive(true);
            this.under13Button.transform.FindChild("Unselected").gameObject.SetActive(false);
        }
        else
        {
            this.under13Button.GetComponent<Collider>().enabled = true;
            this.under13Button.transform.FindChild("Selected").gameObject.SetActive(false);
            this.under13Button.transform.FindChild("Unselected").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Same flip as ToggleUnder13, applied to the over-13 button.
    /// </summary>
    private void ToggleOver13()
    {
        if (this.over13Button.GetComponent<Collider>().enabled)
        {
            this.over13Button.GetComponent<Collider>().enabled = false;
            this.over13Button.transform.FindChild("Selected").gameObject.SetActive(true);
            this.over13Button.transform.FindChild("Unselected").gameObject.SetActive(false);
        }
        else
        {
            this.over13Button.GetComponent<Collider>().enabled = true;
            this.over13Button.transform.FindChild("Selected").gameObject.SetActive(false);
            this.over13Button.transform.FindChild("Unselected").gameObject.SetActive(true);
        }
    }
}
