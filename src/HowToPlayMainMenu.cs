/*
 * On each enable, places the move and jump panels off screen and slides them into fixed local
 * positions.
 */
using UnityEngine;
using UnityEngine.UI;

public class HowToPlayMainMenu : MonoBehaviour
{
	[SerializeField] private GameObject _movePanel, _jumpPanel;
	
	private float transitionTime = .25f;

	public void OnEnable()
	{
        // Both panels start at x = ±1500 and keep their current y; z becomes 0.
        _movePanel.transform.localPosition = new Vector3(-1500, _movePanel.transform.localPosition.y);
        _jumpPanel.transform.localPosition = new Vector3(1500, _jumpPanel.transform.localPosition.y);

        BBJuice.MoveTo(_movePanel, new Vector3(-334, 53, 0), transitionTime, BBJuice.Options.TweenAnimationCurve("HowToPlayMove").UseLocalSpace().Delay(0.25f));
        // Both tweens last 0.25s, and the jump panel starts 0.05s after the move panel.
        BBJuice.MoveTo(_jumpPanel, new Vector3(541, 19, 0), transitionTime, BBJuice.Options.TweenAnimationCurve("HowToPlayMove").UseLocalSpace().Delay(0.3f));
    }	
}
