// Stand-in for the analytics SDK (Amplitude): it keeps the user, the user properties and the logged events in
// memory and prints them while logging is on. Nothing is sent anywhere; analytics is not rebuilt.
using System;
using System.Collections.Generic;

public class Amplitude
{
	private static Amplitude instance;

	public static Amplitude Instance
	{
		get { return instance ?? (instance = new Amplitude()); }
	}

	public bool logging;
	public string ApiKey { get; private set; }
	public string UserId { get; private set; }
	public bool TracksSessionEvents { get; private set; }
	public readonly Dictionary<string, object> UserProperties = new Dictionary<string, object>();
	public readonly List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();

	public void init(string apiKey)
	{
		init(apiKey, null);
	}

	public void init(string apiKey, string userId)
	{
		ApiKey = apiKey;
		UserId = userId;
		log("init", userId);
	}

	public void trackSessionEvents(bool track)
	{
		TracksSessionEvents = track;
	}

	public void setUserId(string userId)
	{
		UserId = userId;
		log("user", userId);
	}

	public void setUserProperties(IDictionary<string, object> properties)
	{
		foreach (KeyValuePair<string, object> p in properties)
			UserProperties[p.Key] = p.Value;
	}

	public void clearUserProperties()
	{
		UserProperties.Clear();
	}

	public void logEvent(string eventType, IDictionary<string, object> properties)
	{
		Events.Add(new KeyValuePair<string, IDictionary<string, object>>(eventType, properties));
		log("event", eventType);
	}

	private void log(string what, string value)
	{
		if (logging)
			Console.WriteLine("[Amplitude] {0} {1} (user {2})", what, value, UserId);
	}
}
