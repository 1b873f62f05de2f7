/*
 * Forwards drag and scroll input on this object to the map ScrollRect found by the MapScrollRect
 * tag, so dragging over it still scrolls the map. A Button on the same object, if there is one, is
 * disabled for the length of a drag so that releasing doesn't count as a click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIDraggable : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler,  IScrollHandler
{
	private ScrollRect m_ScrollRect;

	private Button m_Button;


	void Awake ()
	{
		GameObject tagObj = GameObject.FindGameObjectWithTag ("MapScrollRect");
		if (tagObj != null) 
		{
			m_ScrollRect = tagObj.GetComponent<ScrollRect> ();
	        Util.WarnIfObjectNull(() => m_ScrollRect);
		}
		else 
		{
			Debug.LogError ("Cannot find scroll rect obj with tag: MapScrollRect");
		}
			
	    m_Button = GetComponent<Button>();
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (m_Button != null)
	        m_Button.enabled = false;

	    m_ScrollRect.OnBeginDrag(eventData);
	}

	public void OnDrag(PointerEventData eventData)
	{
	    m_ScrollRect.OnDrag(eventData);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (m_Button != null)
	        m_Button.enabled = true;

	    m_ScrollRect.OnEndDrag(eventData);
	}

	public void OnScroll(PointerEventData data)
	{
	    m_ScrollRect.OnScroll(data);
	}
}
