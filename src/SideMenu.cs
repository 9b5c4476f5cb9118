/*
 * Slides a side panel in from the left and back out, and opens views through the view manager.
 * Start parks the panel its width plus 30 units left of the anchor and remembers that spot. Open
 * and Close ease it toward x 0 or back, with both buttons disabled during the move. OnOpened fires
 * as opening starts and OnClosed once the panel is back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class SideMenu : MonoBehaviour
{
    public static SideMenu Instance { get; private set; }

    public delegate void SendEvent();

    public event SendEvent OnOpened;
    public event SendEvent OnMoving;
    public event SendEvent OnClosed;

    public Button closeButton;
    public Button openButton;
    public RectTransform sideMenu;

    public IxviVio.IxviVioViewManager viewManager;

    private Vector2 startPosition;
    public GameObject AR;

    [Serializable]
    public class Messages
    {
        public string[] messages = new string[0];
    }

    public Messages messagesList;

    // Use this for initialization
    void Awake()
    {
        Instance = this;
    }
    void Start()
    {
        sideMenu.anchoredPosition = new Vector2(-sideMenu.rect.width - 30, 0);
        startPosition = sideMenu.anchoredPosition;
        closeButton.gameObject.SetActive(false);
    }

    public void ShowMenu()
    {
        StartCoroutine("Open");
    }

    public void HideMenu()
    {
        StartCoroutine("Close");
    }

    private IEnumerator Open()
    {
        closeButton.enabled = false;
        openButton.enabled = false;

        if (OnOpened != null)
            OnOpened();

        float timeSinceStarted = 0f;

        while (true)
        {
            // The Lerp fraction grows each frame, about 0.05 and then 0.10 at 60 fps. Once the
            // fraction reaches 1 the panel lands on the target, so a slide lasts at most about a
            // third of a second.
            timeSinceStarted += 3 * Time.deltaTime;
            Vector2 targetPos = new Vector2(0f, sideMenu.anchoredPosition.y);
            sideMenu.anchoredPosition = Vector2.Lerp(sideMenu.anchoredPosition, targetPos, timeSinceStarted);

            if (Vector2.Distance(sideMenu.anchoredPosition, targetPos) <= 0.1f)
            {
                closeButton.gameObject.SetActive(true);
                closeButton.enabled = true;
                openButton.enabled = true;
                yield break;
            }
            yield return null;
        }
    }

    private IEnumerator Close()
    {
        closeButton.enabled = false;
        openButton.enabled = false;
        float timeSinceStarted = 0f;
        while (true)
        {
            timeSinceStarted += 3 * Time.deltaTime;

            sideMenu.anchoredPosition = Vector3.Lerp(sideMenu.anchoredPosition, startPosition, timeSinceStarted);

            if (Vector2.Distance(sideMenu.anchoredPosition, startPosition) <= 0.1f)
            {
                // OnClosed fires only once the panel is back, which is when CommunityView rebuilds
                // its list.
                if (OnClosed != null)
                    OnClosed();
                closeButton.gameObject.SetActive(false);
                closeButton.enabled = true;
                openButton.enabled = true;
                yield break;
            }
            yield return null;
        }
    }

    public void openView(string view)
    {
        // The menu starts closing while every current view is deleted and the named one created;
        // CommunityView.Refresh reloads itself this way.
        HideMenu();
        viewManager.DeleteAllViews();
        viewManager.CreateView(view);
    }
}
