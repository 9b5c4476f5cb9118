using IxviVio;
using UnityEngine;

/// <summary>
/// Shows the shared AR object on the side menu only while this view exists.
/// </summary>
public class ARView : IxviVioView
{

    // Use this for initialization
    void Start()
    {
        SideMenu.Instance.AR.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnDestroy()
    {
        SideMenu.Instance.AR.SetActive(false);
    }
}
