// Stand-in for the Amplitude analytics SDK (class Amplitude) as Analytics and GameplayUI call it. Nothing is sent
// anywhere: the stand-in keeps what it is given (key, user id, user properties, events, revenues, sessions) for a
// test to read, and writes a log line for each event and revenue. Event and property dictionaries are copied when
// logged, since the game reuses its event objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Amplitude
{
    public sealed class LoggedEvent
    {
        public string Name;
        public Dictionary<string, object> Properties;
    }

    public sealed class LoggedRevenue
    {
        public string ProductId;
        public int Quantity;
        public float Price;
        public string Receipt;
        public string ReceiptSignature;
        public string CurrencyCode;
        public Dictionary<string, object> Properties;
    }

    private static Amplitude instance;

    private readonly object gate = new object();
    private readonly List<LoggedEvent> events = new List<LoggedEvent>();
    private readonly List<LoggedRevenue> revenues = new List<LoggedRevenue>();
    private readonly Dictionary<string, object> userProperties = new Dictionary<string, object>();

    public static Amplitude Instance
    {
        get { return instance ?? (instance = new Amplitude()); }
    }

    public string ApiKey { get; private set; }
    public string UserId { get; private set; }
    public string DeviceId { get; private set; }
    public int SessionsStarted { get; private set; }
    public int SessionsEnded { get; private set; }
    public bool InSession { get; private set; }

    public List<LoggedEvent> Events
    {
        get { lock (gate) { return new List<LoggedEvent>(events); } }
    }

    public Dictionary<string, object> UserProperties
    {
        get { lock (gate) { return new Dictionary<string, object>(userProperties); } }
    }

    public void init(string apiKey)
    {
        Console.WriteLine("[Amplitude] init " + apiKey);
        ApiKey = apiKey;
        if (DeviceId == null)
        {
            // This id is new on each run and never stored, unlike Amplitude, which keeps the
            // device id across launches.
            DeviceId = Guid.NewGuid().ToString();
        }
    }

    /// <summary>The id this install got at init (null before init).</summary>
    public string getDeviceId()
    {
        return DeviceId;
    }

    public void setUserId(string userId)
    {
        UserId = userId;
    }

    public void setUserProperties(IDictionary<string, object> properties)
    {
        if (properties == null)
        {
            return;
        }
        lock (gate)
        {
            foreach (KeyValuePair<string, object> pair in properties)
            {
                userProperties[pair.Key] = pair.Value;
            }
        }
    }

    public void startSession()
    {
        SessionsStarted++;
        InSession = true;
    }

    public void endSession()
    {
        SessionsEnded++;
        InSession = false;
    }

    public void logEvent(string eventName, IDictionary<string, object> eventProperties)
    {
        Console.WriteLine("[Amplitude] event " + eventName + " " + Describe(eventProperties));
        lock (gate)
        {
            events.Add(new LoggedEvent { Name = eventName, Properties = Copy(eventProperties) });
        }
    }

    public void logRevenue(string productId, int quantity, float price, string receipt, string receiptSignature, string currencyCode,
        IDictionary<string, object> eventProperties)
    {
        Console.WriteLine("[Amplitude] revenue " + productId + " x" + quantity + " " + price + " " + currencyCode);
        lock (gate)
        {
            revenues.Add(new LoggedRevenue
            {
                ProductId = productId,
                Quantity = quantity,
                Price = price,
                Receipt = receipt,
                ReceiptSignature = receiptSignature,
                CurrencyCode = currencyCode,
                Properties = Copy(eventProperties)
            });
        }
    }

    /// <summary>A value as the log lines show it: "{k=v, ...}" for a dictionary, "[a, b]" for a list.</summary>
    public static string Describe(object value)
    {
        if (value is IDictionary dictionary)
        {
            return "{" + string.Join(", ", dictionary.Keys.Cast<object>().Select(k => k + "=" + Describe(dictionary[k]))) + "}";
        }
        if (value is IEnumerable list && !(value is string))
        {
            return "[" + string.Join(", ", list.Cast<object>().Select(Describe)) + "]";
        }
        return value == null ? "null" : value.ToString();
    }

    private static Dictionary<string, object> Copy(IDictionary<string, object> source)
    {
        return source == null ? new Dictionary<string, object>() : new Dictionary<string, object>(source);
    }
}
