// Stands in for the Google Analytics plug-in (GoogleAnalyticsV4): sessions, events and transactions are logged.
using UnityEngine;

public class GoogleAnalyticsV4
{
	public static readonly GoogleAnalyticsV4 instance = new GoogleAnalyticsV4();

	/// <summary>
	/// Nothing here reaches Google Analytics, unlike the real plug-in, which sends each of these
	/// calls as a hit to its servers.
	/// </summary>
	public void StartSession()
	{
		Debug.Log("GoogleAnalyticsV4: session start");
	}

	public void StopSession()
	{
		Debug.Log("GoogleAnalyticsV4: session stop");
	}

	public void LogEvent(string _eventCategory, string _eventAction, string _eventLabel, long _value)
	{
		Debug.Log("GoogleAnalyticsV4: event " + _eventCategory + " " + _eventAction + " " + _eventLabel + " " + _value);
	}

	public void LogTransaction(string _transID, string _affiliation, double _revenue, double _tax, double _shipping, string _currencyCode)
	{
		Debug.Log("GoogleAnalyticsV4: transaction " + _transID + " " + _affiliation + " " + _revenue + " " + _tax + " " + _shipping + " " + _currencyCode);
	}

	public void LogItem(string _transID, string _name, string _sku, string _category, double _price, long _quantity, string _currencyCode)
	{
		Debug.Log("GoogleAnalyticsV4: item " + _transID + " " + _name + " " + _sku + " " + _category + " " + _price + " " + _quantity + " " + _currencyCode);
	}
}
