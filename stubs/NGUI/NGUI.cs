// Stand-in for the NGUI widgets the scripts use (a small working replacement, not NGUI's code):
// button colours and their tween, labels, sliders, the popup list, click listeners and
// Localization's language choice.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens the target's colour: to hover and pressed colours and back to the colour the target had
/// when it started.
/// </summary>
public class UIButtonColor : MonoBehaviour
{
	public Color hover = new Color(0.88f, 1f, 0.88f, 1f);
	public Color pressed = new Color(0.72f, 0.72f, 0.72f, 1f);
	public float duration = 0.2f;

	GameObject mTarget;
	Color mColor;
	bool mStarted;

	/// <summary>The object whose colour is tweened; its own object unless set.</summary>
	public GameObject tweenTarget
	{
		get { Init(); return mTarget; }
		set { mTarget = value; }
	}

	public Color defaultColor
	{
		get { Init(); return mColor; }
		set { Init(); mColor = value; }
	}

	void Init()
	{
		if (mStarted)
			return;
		mStarted = true;
		if (mTarget == null)
			mTarget = gameObject;
		TweenColor tc = mTarget.GetComponent<TweenColor>();
		mColor = tc != null ? tc.color : Color.white;
	}

	void Start()
	{
		Init();
	}

	protected virtual void OnEnable()
	{
		if (mStarted)
			TweenColor.Begin(tweenTarget, duration, defaultColor);
	}

	protected virtual void OnHover(bool isOver)
	{
		TweenColor.Begin(tweenTarget, duration, isOver ? hover : defaultColor);
	}

	protected virtual void OnPress(bool isPressed)
	{
		TweenColor.Begin(tweenTarget, duration, isPressed ? pressed : defaultColor);
	}
}

/// <summary>Moves <c>color</c> toward <c>to</c> over the duration, then disables itself.</summary>
public class TweenColor : MonoBehaviour
{
	public Color color = Color.white;
	Color from;
	Color to;
	float duration;
	float elapsed;

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor tc = go.GetComponent<TweenColor>() ?? go.AddComponent<TweenColor>();
		tc.from = tc.color;
		tc.to = color;
		tc.duration = duration;
		tc.elapsed = 0f;
		tc.enabled = true;
		return tc;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		color = duration > 0f ? Color.Lerp(from, to, elapsed / duration) : to;
		if (elapsed >= duration)
			enabled = false;
	}
}

public class UILabel : MonoBehaviour
{
	public string text = string.Empty;
}

public class UISlider : MonoBehaviour
{
	public float sliderValue;
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";
	public Action<string> onSelectionChange;
	string mSelection;

	/// <summary>A different selection is told to onSelectionChange and to the event receiver.</summary>
	public string selection
	{
		get { return mSelection; }
		set
		{
			if (mSelection == value)
				return;
			mSelection = value;
			if (onSelectionChange != null)
				onSelectionChange(value);
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UIEventListener : MonoBehaviour
{
	public Action<GameObject> onClick;

	public static UIEventListener Get(GameObject go)
	{
		return go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
	}

	void OnClick()
	{
		if (onClick != null)
			onClick(gameObject);
	}
}

public static class UICamera
{
	public static bool inputHasFocus;
}

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		go.SetActive(state);
	}
}

public class Localization : MonoBehaviour
{
	public static Localization instance;
	public TextAsset[] languages;
	string mLanguage;

	public Localization()
	{
		instance = this;
	}

	/// <summary>Takes only the name of one of the languages.</summary>
	public string currentLanguage
	{
		get { return mLanguage; }
		set
		{
			if (languages != null && Array.Exists(languages, l => l != null && l.name == value))
				mLanguage = value;
		}
	}
}
