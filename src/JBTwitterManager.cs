/*
 * A singleton type holding two private string constants and no methods.
 */
using UnityEngine;

public class JBTwitterManager : Singleton<JBTwitterManager>
{
	private const string CONSUMER_KEY      = "YOUR_TWITTER_CONSUMER_KEY";
	private const string CONSUMER_SECRET   = "YOUR_TWITTER_CONSUMER_SECRET";
}
