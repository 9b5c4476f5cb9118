/*
 * Lists communities in a scroll layout and opens a detail view for the one picked.
 * DownloadCommunities takes both cached lists from ServerProtocol, which reads memory first and
 * then PlayerPrefs. When either list is missing, it downloads the JSON, turns each result into a
 * Community, and stores the built list and the raw hashtables back in ServerProtocol and
 * PlayerPrefs. CreateScroll makes one item per community and binds its button to the raw hashtable
 * at the same index, which goes to CommunityDetailView.LoadData once the rules popup's join button
 * is pressed. Refresh clears every cache and reopens the view so the next load downloads afresh.
 */
using IxviVio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CommunityView : IxviVioView
{
    public GameObject communityItem;
    public GameObject layout;

    /// <summary>
    /// Community objects shown by CreateScroll, filled from the cache or the download.
    /// </summary>
    private ArrayList communitiesList;

    /// <summary>
    /// Raw result hashtables in the same order as communitiesList; CreateScroll indexes it to pass
    /// the matching entry to the detail view.
    /// </summary>
    ArrayList list;

    public GameObject popUpRules;
    public Button joinButton;

    void Start()
    {
        // Each time the side menu finishes closing, the list is rebuilt unless the loading overlay
        // is on; OnDestroy removes this handler again.
        SideMenu.Instance.OnClosed += Instance_OnClosed;
        Init();
    }

    public void Refresh()
    {
        // The overlay is switched on first, which also keeps Instance_OnClosed from starting a
        // second load while it stays on.
        ServerProtocol.Instance.loadingBG.SetActive(true);
        // Both memory lists and both PlayerPrefs keys are cleared, so LoadCommunities and
        // LoadCommunitiesHash return null and the reopened view downloads again.
        ServerProtocol.Instance.listCommunities.Clear();
        ServerProtocol.Instance.listCommunitiesHash.Clear();
        PlayerPrefs.DeleteKey("Communities");
        PlayerPrefs.DeleteKey("CommunitiesHash");
        SideMenu.Instance.openView("CommunityView");
    }

    private void Instance_OnClosed()
    {
        // While the overlay is on, a load is taken to be running, so closing the menu does not
        // start another.
        if (!ServerProtocol.Instance.loadingBG.activeSelf)
        {
            Init();
        }
    }

    private void Init()
    {
        StartCoroutine(DownloadCommunities());
    }

    void OnDestroy()
    {
        SideMenu.Instance.OnClosed -= Instance_OnClosed;
    }

    IEnumerator DownloadCommunities()
    {
        ServerProtocol.Instance.loadingBG.SetActive(true);
        // Waiting until the end of the frame lets the overlay be drawn before the cache is read
        // and decoded.
        yield return new WaitForEndOfFrame();
        communitiesList = ServerProtocol.Instance.LoadCommunities();
        list = ServerProtocol.Instance.LoadCommunitiesHash();
        // Both lists must be present for the cached path. If either is missing the view downloads
        // again, since CreateScroll reads list with the same counter it uses for communitiesList.
        if (communitiesList == null || list==null)
        {
            communitiesList = new ArrayList();
            WWW www = new WWW(ServerProtocol.Instance.urlGetCommunities);
            yield return www;
            // On a request error nothing is parsed or cached and communitiesList stays empty, so
            // CreateScroll builds no items.
            if (string.IsNullOrEmpty(www.error))
            {
                Hashtable hashtableFromJson = (Hashtable)JSON.JsonDecode(www.text);
                // A reply without results also leaves the empty list, showing no items and caching
                // nothing.
                if (hashtableFromJson["results"] != null)
                {
                    list = (ArrayList)hashtableFromJson["results"];
                    foreach (Hashtable temp in list)
                    {
                        Community communitiy = new Community();

                        if (temp["id"] != null)
                            communitiy.id = (int)temp["id"];

                        if (temp["owner"] != null)
                        {
                            Member member = new Member();
                            // An owner sent as a bare id, as the detail view allows, gives a member
                            // with that id alone.
                            Hashtable auxMember = temp["owner"] as Hashtable ?? new Hashtable { { "id", temp["owner"] } };
                            if (auxMember["name"] != null)
                                member.name = auxMember["name"].ToString();
                            if (auxMember["photo"] != null)
                                member.photo = auxMember["photo"].ToString();
                            if (auxMember["id"] != null)
                                member.id = (int)auxMember["id"];
                            if (auxMember["city"] != null)
                                member.city = auxMember["city"].ToString();
                            if (auxMember["country"] != null)
                                member.country = auxMember["country"].ToString();
                            if (auxMember["lat"] != null)
                                member.lat = (float)auxMember["lat"];
                            if (auxMember["lng"] != null)
                                member.lng = (float)auxMember["lng"];
                            communitiy.owner = member;
                        }

                        if (temp["topics_number"] != null)
                            communitiy.topics_number = (int)temp["topics_number"];

                        if (temp["members"] != null)
                        {
                            communitiy.lastMembers = new ArrayList();
                            ArrayList membersList = (ArrayList)temp["members"];
                            // Each members entry becomes a Members record holding its own id, the
                            // nested member, the join date and the community id.
                            foreach (Hashtable auxMember in membersList)
                            {
                                Members myMemebers = new Members();

                                if (auxMember["id"] != null)
                                    myMemebers.id = (int)auxMember["id"];

                                if (auxMember["member"] != null)
                                {
                                    Member member = new Member();
                                    Hashtable subMember = (Hashtable)auxMember["member"];
                                    if (subMember["name"] != null)
                                        member.name = subMember["name"].ToString();
                                    if (subMember["photo"] != null)
                                        member.photo = subMember["photo"].ToString();
                                    if (subMember["id"] != null)
                                        member.id = (int)subMember["id"];
                                    if (subMember["city"] != null)
                                        member.city = subMember["city"].ToString();
                                    if (subMember["country"] != null)
                                        member.country = subMember["country"].ToString();
                                    if (subMember["lat"] != null)
                                        member.lat = (float)subMember["lat"];
                                    if (subMember["lng"] != null)
                                        member.lng = (float)subMember["lng"];
                                    myMemebers.member = member;
                                }

                                if (auxMember["since"] != null)
                                    myMemebers.dateSince = auxMember["since"].ToString();

                                if (auxMember["community"] != null)
                                    myMemebers.communityID = (int)auxMember["community"];

                                // Every member entry is kept, though CreateScroll shows at most
                                // three.
                                communitiy.lastMembers.Add(myMemebers);
                            }
                        }

                        if (temp["name"] != null)
                            communitiy.name = temp["name"].ToString();

                        if (temp["country"] != null)
                            communitiy.country = temp["country"].ToString();

                        if (temp["created"] != null)
                            communitiy.createdDate = temp["created"].ToString();

                        if (temp["updated"] != null)
                            communitiy.updatedDate = temp["updated"].ToString();

                        if (temp["description"] != null)
                            communitiy.description = temp["description"].ToString();

                        if (temp["photo"] != null)
                            communitiy.photo = temp["photo"].ToString();

                        if (temp["closed"] != null)
                            communitiy.closed = (bool)temp["closed"];

                        if (temp["cover"] != null)
                            communitiy.cover = temp["cover"].ToString();

                        if (temp["stats_views"] != null)
                            communitiy.stats_views = (int)temp["stats_views"];

                        // Communities without a members field keep lastMembers null, which
                        // CreateScroll shows as no members.
                        communitiesList.Add(communitiy);
                    }
                    // The built objects and the raw hashtables are stored together, keeping their
                    // order aligned for CreateScroll.
                    ServerProtocol.Instance.listCommunities = communitiesList;
                    ServerProtocol.Instance.listCommunitiesHash = list;

                    PlayerPrefs.SetString("Communities", JSON.JsonEncode(communitiesList));
                    PlayerPrefs.SetString("CommunitiesHash", JSON.JsonEncode(list));
                    // The date saved here is what ServerProtocol.Start checks to drop both
                    // community keys once it is more than two days old.
                    PlayerPrefs.SetString("CommunitiesLastSaved", DateTime.Today.ToShortDateString());
                }

            }
        }
        // Reached after a cache hit, a download or a failed request alike, so the overlay is
        // turned off on every path that does not throw.
        CreateScroll();
        ServerProtocol.Instance.loadingBG.SetActive(false);
    }

    void CreateScroll()
    {
        int i = 0;
        // Items from an earlier call are removed first, so the list is shown once.
        foreach (Transform child in layout.transform)
            if (child.GetComponent<CommunityItem>() != null)
                Destroy(child.gameObject);
        foreach (Community community in communitiesList)
        {
            GameObject item = Instantiate(communityItem);
            item.transform.SetParent(layout.transform, false);
            // Each new item goes above the earlier ones, so communities A, B, C appear as C, B, A.
            item.transform.SetAsFirstSibling();
            CommunityItem auxItem = item.GetComponent<CommunityItem>();
            auxItem.title.text = community.name;

            // The description is appended to whatever text the prefab already holds.
            auxItem.description.text += community.description;
            auxItem.topics.text = community.topics_number.ToString() + " topics are being discussed in this community.";
            auxItem.remote.Load(ServerProtocol.urlBase + community.photo);
            int membersCount = community.lastMembers != null ? community.lastMembers.Count : 0;
            // Only the prefab's three member slots are used. With five members, slots 0 to 2 show
            // the first three; slots beyond the count are left untouched.
            if (membersCount > 3)
                membersCount = 3;
            for (int j = 0; j < membersCount; j++)
            {
                auxItem.latestMembers[j].SetActive(true);
                Members member = (Members)community.lastMembers[j];
                auxItem.latestMembersText[j].text = member.member.name;
                auxItem.remoteMembers[j].Load(ServerProtocol.urlBase + member.member.photo);
            }
            auxItem.createdByText.text = "<color=#D3B977FF>Created by: </color>" + (community.owner != null ? community.owner.name : string.Empty) + "\n <color=#D3B977FF>on: </color>" + community.createdDate;

            // i advances in step with communitiesList, so each button receives the raw hashtable
            // of its own community.
            Hashtable hashtable = (Hashtable)list[i];
            communityClickHandler(auxItem.viewCommunityButton, hashtable);
            i++;
        }
    }

    void communityClickHandler(Button b, Hashtable data)
    {
        b.onClick.AddListener(() =>
        {
            // The join button's old listeners are removed first, so it opens only the community
            // clicked last.
            popUpRules.SetActive(true);
            joinButton.onClick.RemoveAllListeners();
            joinButton.onClick.AddListener(() =>
            {
                // The detail view is created and filled from the raw hashtable, and then the popup
                // is closed.
                IxviVioView view = CreateView("CommunityDetailView", this, true);
                view.GetComponent<CommunityDetailView>().LoadData(data);
                popUpRules.SetActive(false);
            });
        });
    }
}
