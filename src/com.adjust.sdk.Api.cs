using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using com.adjust.sdk;

public class UserAcquisitionAttribution
{
	private AdjustAttribution adjustAttribution;

	public UserAcquisitionAttribution(AdjustAttribution adjustAttrib)
	{
		adjustAttribution = adjustAttrib;
	}

	public UserAcquisitionAttribution ()
	{
		adjustAttribution = new AdjustAttribution();
	}

	public UserAcquisitionAttribution(string jsonString) {
		adjustAttribution = new AdjustAttribution(jsonString);
	}

	public UserAcquisitionAttribution(Dictionary<string, string> dicAttributionData)
	{
		adjustAttribution = new AdjustAttribution(dicAttributionData);
	}

	public string adid {
		set{
			adjustAttribution.adid = value;
		}
		get{
			return adjustAttribution.adid;
		}
	}

	public string network {
		set {
			adjustAttribution.network = value;
		}
		get {
			return adjustAttribution.network;
		}
	}

	public string adgroup {
		set {
			adjustAttribution.adgroup = value;
		}
		get {
			return adjustAttribution.adgroup;
		}
	}

	public string campaign {
		set {
			adjustAttribution.campaign = value;
		}
		get{
		    return adjustAttribution.campaign;
		}
	}

	public string creative {
		set
        {
			 adjustAttribution.creative = value;
		}
		get{
		    return adjustAttribution.creative;
		}
	}

	public string clickLabel {
		set {
			 adjustAttribution.clickLabel = value;
		}
		get {
			return adjustAttribution.clickLabel;
		}
	}

	public string trackerName {
		set {
			adjustAttribution.trackerName = value;
		}
		get {
			return adjustAttribution.trackerName;
		}
	}

	public string trackerToken {
		set {
			adjustAttribution.trackerToken = value;
		}
		get {
			return adjustAttribution.trackerToken;
		}
	}
}

public class UserAcquisitionEvent
{
    // Adjust: https://doc.adjust.com/en/unity-sdk/#sending-events
    // Name                        iOS Token	GP Token	    Amazon Token
    // Achieved Level	           mwz6wo       5zsz81
    // Facebook SignIn	           2tb2yr       b8yfpt
    // Currency Spent	           slx8rh       gv8pz8
    // Initiated Checkout	       wu38dy       isvc6l
    // Purchase	                   oz8ryw	    axr4ic
    // Match Ended	               9jbeol	    pehgz2
    // Match Started	           8qlzgo	    xflb5n
    // Tutorial Complete	       ot5u9t	    swe9zr
    // Clan Account                bi1ayn	    qxhoa8
    // Clan Interaction            f11g2d	    vnwln0
    // Ad Watched                  o2j5l8	    32xn51
    // Social Event                vsskcf	    6u8gep
    // Sign Up                     lhvv8i	    cf8gks
    // Social Invite Sent          laalh5	    q3g8vv
    // Spent Credits               faw18x	    jbby4v

    private AdjustEvent adjustEvent;

	private UserAcquisitionEvent(string iOSToken, string GPToken, string amazonToken)
	{
		#if UNITY_IOS && !UNITY_EDITOR
		adjustEvent = new AdjustEvent(iOSToken);
		#elif UNITY_ANDROID && !UNITY_EDITOR
		if (Context.Android.AmazonDevice.Get() == Context.Android.AmazonDevice.NotAmazon) 
		{
			adjustEvent = new AdjustEvent(GPToken);
		} 
		else 
		{
			adjustEvent = new AdjustEvent(amazonToken);
		}
		#else
		adjustEvent = new AdjustEvent(GPToken);
		#endif
	}

    public static UserAcquisitionEvent AchievedLevel
    {
        get { return new UserAcquisitionEvent( "mwz6wo", "5zsz81", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent FacebookSignIn
    {
        get { return new UserAcquisitionEvent( "2tb2yr", "b8yfpt", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent CurrencySpent
    {
        get { return new UserAcquisitionEvent( "slx8rh", "gv8pz8", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent InitiatedCheckout
    {
        get { return new UserAcquisitionEvent( "wu38dy", "isvc6l", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent Purchase
    {
        get { return new UserAcquisitionEvent( "oz8ryw", "axr4ic", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent MatchEnded
    {
        get { return new UserAcquisitionEvent( "9jbeol", "pehgz2", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent MatchStarted
    {
        get { return new UserAcquisitionEvent( "8qlzgo", "xflb5n", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent TutorialComplete
    {
        get { return new UserAcquisitionEvent( "ot5u9t", "swe9zr", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent ClanAccount
    {
        get { return new UserAcquisitionEvent( "bi1ayn", "qxhoa8", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent ClanInteraction
    {
        get { return new UserAcquisitionEvent( "f11g2d", "vnwln0", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent AdWatched
    {
        get { return new UserAcquisitionEvent( "o2j5l8", "32xn51", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent SocialEvent
    {
        get { return new UserAcquisitionEvent( "vsskcf", "6u8gep", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent SignUp
    {
        get { return new UserAcquisitionEvent( "lhvv8i", "cf8gks", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent SocialInviteSent
    {
        get { return new UserAcquisitionEvent( "laalh5", "q3g8vv", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static UserAcquisitionEvent SpentCredits
    {
        get { return new UserAcquisitionEvent( "faw18x", "jbby4v", "AMAZON_IS_NOT_SETUP_YET" ); }
    }

    public static implicit operator AdjustEvent(UserAcquisitionEvent value) {
		return value.adjustEvent;
	}

	public void setRevenue(double amount, string currency)
    {
		adjustEvent.setRevenue (amount, currency);
	}

	public void addCallbackParameter(string key, string value) {
		adjustEvent.addCallbackParameter (key, value);
	}

	public void addPartnerParameter(string key, string value)
    {
        if(adjustEvent != null)
        {
            adjustEvent.addPartnerParameter(key, value);
        }
	}

	public void setTransactionId(string transactionId) {
		adjustEvent.setTransactionId (transactionId);
	}
}
