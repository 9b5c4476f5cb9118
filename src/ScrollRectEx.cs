/*
 * Extends a ScrollRect so that a drag starting along an axis it does not scroll is handed to its
 * ancestors. This lets a nested scroll view pass such a gesture to the one around it. OnBeginDrag
 * picks the route from the first delta, routeToParent keeps that choice for OnDrag and OnEndDrag,
 * and OnEndDrag resets it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class ScrollRectEx : ScrollRect
{
	private bool routeToParent = false;
	public override void OnInitializePotentialDrag(PointerEventData eventData)
	{
		DoForParents<IInitializePotentialDragHandler>((parent) =>
		{
			parent.OnInitializePotentialDrag(eventData);
		});
		base.OnInitializePotentialDrag(eventData);
	}

	public override void OnDrag(PointerEventData eventData)
	{
		if (routeToParent)
			DoForParents<IDragHandler>((parent) => { parent.OnDrag(eventData); });
		else
			base.OnDrag(eventData);
	}

	public override void OnBeginDrag(PointerEventData eventData)
	{
		// A mostly sideways start goes up when horizontal scrolling is off, and a mostly vertical
		// start when vertical is off; equal components stay here.
		if (!horizontal && Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y))
			routeToParent = true;
		else if (!vertical && Mathf.Abs(eventData.delta.x) < Mathf.Abs(eventData.delta.y))
			routeToParent = true;
		else
			routeToParent = false;
		if (routeToParent)
			DoForParents<IBeginDragHandler>((parent) => { parent.OnBeginDrag(eventData); });
		else
			base.OnBeginDrag(eventData);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		if (routeToParent)
			DoForParents<IEndDragHandler>((parent) => { parent.OnEndDrag(eventData); });
		else
			base.OnEndDrag(eventData);
		routeToParent = false;
	}

	/// <summary>
	/// Runs the action on every component of every ancestor that implements T, nearest first.
	/// </summary>
	private void DoForParents<T>(System.Action<T> action) where T : IEventSystemHandler
	{
		Transform parent = transform.parent;
		while (parent != null)
		{
			foreach (T component in parent.GetComponents<T>())
				action(component);
			parent = parent.parent;
		}
	}
}
