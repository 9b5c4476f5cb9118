/*
 * Holds the backend URLs and the shared in-memory copies of the opportunity, company, event and
 * community lists, reached through Instance. Start removes any PlayerPrefs cache group whose saved
 * date is more than two days before today. Each Load method returns its memory list when that list
 * has items, and otherwise decodes the matching PlayerPrefs JSON into the field. It returns null
 * when neither exists, which callers take as the cue to download.
 */
using IxviVio;
using System;
using System.Collections;
using UnityEngine;

public class ServerProtocol : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; an Awake on any later instance replaces it.
    /// </summary>
    public static ServerProtocol Instance { get; private set; }

    /// <summary>
    /// Every URL below is built from urlBase when the instance is created, so a later change to
    /// urlBase does not reach them.
    /// </summary>
    [NonSerialized]
    public static string urlBase = "https://app-backend.example/";
    [NonSerialized]
    public string urlServer = urlBase;

    /// <summary>
    /// server and urlGetRecommendedOportunities hold the same string, both ending in an empty
    /// company= parameter.
    /// </summary>
    [NonSerialized, HideInInspector]
    public string server = urlBase + "backend/api/follow_opportunity_recommendation_query//?format=json&company=";
    
    [NonSerialized,HideInInspector]
    public string urlGetRecommendedOportunities = urlBase + "backend/api/follow_opportunity_recommendation_query//?format=json&company=";

    [NonSerialized,HideInInspector]
    public string urlGetOportunities = urlBase + "backend/api/opportunity/?format=json";

    [NonSerialized, HideInInspector]
    public string urlGetRecommendedEvents = urlBase + "backend/api/follow_event_recommendation_query//?format=json&company=";

    [NonSerialized,HideInInspector]
    public string urlGetEvents = urlBase + "backend/api/event/?format=json";

    [NonSerialized, HideInInspector]
    public string urlGetCompanies = urlBase + "backend/api/volCompanyForSearch/?format=json";

    /// <summary>
    /// Ends in an empty id= parameter.
    /// </summary>
    [NonSerialized,HideInInspector]
    public string urlGetRecommendedCompanies = urlBase + "backend/api/matchedCompanies/?format=json&id=";

    [NonSerialized, HideInInspector]
    public string urlGetCommunities = urlBase + "backend/api/community/?format=json";

    [NonSerialized, HideInInspector]
    public string urlGetEbooks = urlBase + "backend/api/locationEbooks/?format=json";

    [NonSerialized,HideInInspector]
    public string urlLogin = urlBase + "backend/auth/login/";

    [NonSerialized,HideInInspector]
    public string urlForgotPass = urlBase + "backend/auth/password_reset/";

    public string csrftoken;
    public string setCookie;

    /// <summary>
    /// Overlay the views switch on while loading; CommunityView also reads it to tell whether a
    /// load is running.
    /// </summary>
    public GameObject loadingBG;
    public ArrayList listOpportunitiesRecommended;
    public ArrayList listOpportunitiesAll;

    public ArrayList listCompaniesRecommended;
    public ArrayList listCompaniesAll;

    public ArrayList listEventsRecommended;
    public ArrayList listEventsAll;

    /// <summary>
    /// listCommunities holds built community objects and listCommunitiesHash the raw hashtables in
    /// the same order; CommunityView sets and clears both together.
    /// </summary>
    public ArrayList listCommunities;
    public ArrayList listCommunitiesHash;

    void Awake()
    {
        Instance = this;
    }

	// Use this for initialization
	void Start () {
        string lastSaved = string.Empty;
        // A missing key or an empty string skips the check. For example, a cache saved on the 1st
        // gives a limit of the 3rd. On the 3rd, Today compares equal and the cache stays; on the
        // 4th it is later and both keys are deleted.
        if (PlayerPrefs.HasKey("OpportunitiesLastSaved") && !PlayerPrefs.GetString("OpportunitiesLastSaved").Equals(string.Empty))
        {
            lastSaved = PlayerPrefs.GetString("OpportunitiesLastSaved");

            DateTime lastSavedDate = DateTime.Parse(lastSaved);

            if(DateTime.Compare(DateTime.Today, lastSavedDate.AddDays(2)) > 0) //more than 2 days            
            {
                // Only the data keys go; the LastSaved date stays until the next save overwrites
                // it.
                PlayerPrefs.DeleteKey("OpportunitiesRecommended");
                PlayerPrefs.DeleteKey("OpportunitiesAll");
            }
        }

        // Same two-day rule for the company lists.
        if (PlayerPrefs.HasKey("CompaniesLastSaved") && !PlayerPrefs.GetString("CompaniesLastSaved").Equals(string.Empty))
        {
            lastSaved = PlayerPrefs.GetString("CompaniesLastSaved");

            DateTime lastSavedDate = DateTime.Parse(lastSaved);

            if (DateTime.Compare(DateTime.Today, lastSavedDate.AddDays(2)) > 0) //2 days
            {
                PlayerPrefs.DeleteKey("CompaniesRecommended");
                PlayerPrefs.DeleteKey("CompaniesAll");
            }
        }

        // Same two-day rule for the event lists.
        if (PlayerPrefs.HasKey("EventsLastSaved") && !PlayerPrefs.GetString("EventsLastSaved").Equals(string.Empty))
        {
            lastSaved = PlayerPrefs.GetString("EventsLastSaved");

            DateTime lastSavedDate = DateTime.Parse(lastSaved);

            if (DateTime.Compare(DateTime.Today, lastSavedDate.AddDays(2)) > 0) //2 days
            {
                PlayerPrefs.DeleteKey("EventsRecommended");
                PlayerPrefs.DeleteKey("EventsAll");
            }
        }

        if (PlayerPrefs.HasKey("CommunitiesLastSaved") && !PlayerPrefs.GetString("CommunitiesLastSaved").Equals(string.Empty))
        {
            lastSaved = PlayerPrefs.GetString("CommunitiesLastSaved");

            DateTime lastSavedDate = DateTime.Parse(lastSaved);

            if (DateTime.Compare(DateTime.Today, lastSavedDate.AddDays(2)) > 0) //2 days
            {
                // Both community lists are dropped together, so the object list and the raw
                // hashtables never go out of step.
                PlayerPrefs.DeleteKey("Communities");
                PlayerPrefs.DeleteKey("CommunitiesHash");
            }
        }
    }

    /// <summary>
    /// A memory list with no items counts as absent. For example, an empty
    /// listOpportunitiesRecommended and no saved key give null, not the empty list.
    /// </summary>
    public ArrayList LoadOpportunitiesRecommended()
    {
        if (listOpportunitiesRecommended == null || listOpportunitiesRecommended.Count == 0)
        {
            if (PlayerPrefs.HasKey("OpportunitiesRecommended") && !PlayerPrefs.GetString("OpportunitiesRecommended").Equals(string.Empty))
            {
                string json = PlayerPrefs.GetString("OpportunitiesRecommended");
                // The cast expects the saved JSON to decode to an array. The decoded list replaces
                // the field, so later calls return it without decoding again.
                listOpportunitiesRecommended = (ArrayList)JSON.JsonDecode(json);
            }
            else
                return null;
        }
            return listOpportunitiesRecommended;
    }

    public ArrayList LoadOpportunitiesAll()
    {
        if (listOpportunitiesAll == null || listOpportunitiesAll.Count == 0)
        {
            if (PlayerPrefs.HasKey("OpportunitiesAll") && !PlayerPrefs.GetString("OpportunitiesAll").Equals(string.Empty))
            {
                string json = PlayerPrefs.GetString("OpportunitiesAll");
                listOpportunitiesAll = (ArrayList)JSON.JsonDecode(json);
            }
            else
                return null;
        }
        return listOpportunitiesAll;
    }

    public ArrayList LoadCompaniesRecommended()
    {
        if (listCompaniesRecommended == null || listCompaniesRecommended.Count == 0)
        {
            if (PlayerPrefs.HasKey("CompaniesRecommended") && !PlayerPrefs.GetString("CompaniesRecommended").Equals(string.Empty))
            {
                string json = PlayerPrefs.GetString("CompaniesRecommended");
                listCompaniesRecommended = (ArrayList)JSON.JsonDecode(json);
            }
            else
                return null;
        }
        return listCompaniesRecommended;
    }

    public ArrayList LoadCompaniesAll()
    {
        if (listCompaniesAll == null || listCompaniesAll.Count == 0)
        {
            if (PlayerPrefs.HasKey("CompaniesAll") && !PlayerPrefs.GetString("CompaniesAll").Equals(string.Empty))
            {
                string json = PlayerPrefs.GetString("CompaniesAll");
                listCompaniesAll = (ArrayList)JSON.JsonDecode(json);
            }
            else
                return null;
        }
        return listCompaniesAll;
    }

    public ArrayList LoadEventsRecommended()
    {
        if (listEventsRecommended == null || listEventsRecommended.Count == 0)
        {
            if (PlayerPrefs.HasKey("EventsRecommended") && !PlayerPrefs.GetString("EventsRecommended").Equals(string.Empty))
            {
                string json = PlayerPrefs.GetString("EventsRecommended");
                listEventsRecommended = (ArrayList)JSON.JsonDecode(json);
            }
            else
                return null;
        }
        return listEventsRecommended;
    }

    public ArrayList LoadEventsAll()
    {
        if (listEventsAll == null || listEventsAll.Count == 0)
        {
            if (PlayerPrefs.HasKey("EventsAll") && !PlayerPrefs.GetString("EventsAll").Equals(string.Empty))
            {
                string json = PlayerPrefs.GetString("EventsAll");
                listEventsAll = (ArrayList)JSON.JsonDecode(json);
            }
            else
                return null;
        }
        return listEventsAll;
    }

    /// <summary>
    /// CommunityView calls this together with LoadCommunitiesHash and takes the cached path only
    /// when both are non-null.
    /// </summary>
    public ArrayList LoadCommunities()
    {
        if (listCommunities == null || listCommunities.Count == 0)
        {
            if (PlayerPrefs.HasKey("Communities") && !PlayerPrefs.GetString("Communities").Equals(string.Empty))
            {
                string json = PlayerPrefs.GetString("Communities");
                listCommunities = (ArrayList)JSON.JsonDecode(json);
            }
            else
                return null;
        }
        return listCommunities;
    }

    public ArrayList LoadCommunitiesHash()
    {
        if (listCommunitiesHash == null || listCommunitiesHash.Count == 0)
        {
            if (PlayerPrefs.HasKey("CommunitiesHash") && !PlayerPrefs.GetString("CommunitiesHash").Equals(string.Empty))
            {
                string json = PlayerPrefs.GetString("CommunitiesHash");
                listCommunitiesHash = (ArrayList)JSON.JsonDecode(json);
            }
            else
                return null;
        }
        return listCommunitiesHash;
    }
}
