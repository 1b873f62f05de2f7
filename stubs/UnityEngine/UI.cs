// Stand-in for Unity's UI package (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events),
// not Unity's code: the text, buttons, scroll view and pointer events the game's scripts use.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		private readonly List<UnityAction> m_Listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			m_Listeners.Add(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in m_Listeners.ToArray())
			{
				call();
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public Vector2 delta;
		public Vector2 scrollDelta;
	}

	public interface IBeginDragHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public interface IScrollHandler
	{
		void OnScroll(PointerEventData eventData);
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";

		private float m_FadeFrom = 1f;
		private float m_FadeTo = 1f;
		private double m_FadeStart;
		private float m_FadeDuration;
		private bool m_FadeIgnoresTimeScale;

		/// <summary>The alpha its fades have reached now.</summary>
		public float alpha
		{
			// Unity's Text tweens its alpha over time; this stub keeps no running fade and works
			// the alpha out from the clock when read.
			get
			{
				double now = m_FadeIgnoresTimeScale ? Host.s_Realtime : Host.s_Time;
				float fraction = m_FadeDuration <= 0 ? 1f : (float)((now - m_FadeStart) / m_FadeDuration);
				return Mathf.Lerp(m_FadeFrom, m_FadeTo, fraction);
			}
		}

		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			m_FadeFrom = this.alpha;
			m_FadeTo = alpha;
			m_FadeDuration = duration;
			m_FadeIgnoresTimeScale = ignoreTimeScale;
			m_FadeStart = ignoreTimeScale ? Host.s_Realtime : Host.s_Time;
		}
	}

	public class Button : Behaviour
	{
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public class ButtonClickedEvent : Events.UnityEvent
		{
		}
	}

	/// <summary>Drags (between begin and end) and scrolls move its content.</summary>
	public class ScrollRect : Behaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
	{
		public RectTransform content;

		private bool m_Dragging;

		public void OnBeginDrag(PointerEventData eventData)
		{
			m_Dragging = true;
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (m_Dragging)
			{
				content.anchoredPosition += eventData.delta;
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			m_Dragging = false;
		}

		public void OnScroll(PointerEventData eventData)
		{
			content.anchoredPosition += eventData.scrollDelta;
		}
	}
}
