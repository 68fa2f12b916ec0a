/*
 * Shows its serialized error message in the label on Start, and destroys its own GameObject when
 * the back button handler runs.
 */
using UnityEngine;

public class SocialMediaFailMessage : MonoBehaviour {
    [SerializeField] private string errorMessage;
    [SerializeField] private UILabel errorMessageLabel;

    // Use this for initialization
	public void Start () 
    {
        errorMessageLabel.text = this.errorMessage;
	}
	
    public void BackButtonClicked()
    {
        Destroy(this.gameObject);
    }
}
