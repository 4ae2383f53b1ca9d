// Stand-in for Coherent UI's HTML view (a renderer, not rebuilt): nothing is fetched or drawn.
// The view only prints the page it shows and raises the listener's events.
using System;
using UnityEngine;

namespace Coherent.UI
{
	public class View
	{
		readonly ViewListener listener;

		internal View(ViewListener listener)
		{
			this.listener = listener;
		}

		public void Load(string url)
		{
			Console.WriteLine("web view shows " + url);
			listener.RaiseStopLoading();
		}
	}

	public class ViewListener
	{
		public event Action<View> ViewCreated;
		public event Action StopLoading;
		public event Action<string> NavigateTo;

		internal void RaiseViewCreated(View view) { if (ViewCreated != null) ViewCreated(view); }
		internal void RaiseStopLoading() { if (StopLoading != null) StopLoading(); }
		internal void RaiseNavigateTo(string url) { if (NavigateTo != null) NavigateTo(url); }
	}

	/// <summary>Creates its view on its first frame and loads Page whenever it is set.</summary>
	public class CoherentUIView : MonoBehaviour
	{
		public readonly ViewListener Listener = new ViewListener();
		View view;
		string page;

		public string Page
		{
			get { return page; }
			set
			{
				page = value;
				if (view != null)
					view.Load(value);
			}
		}

		void Update()
		{
			if (view != null)
				return;
			view = new View(Listener);
			Listener.RaiseViewCreated(view);
		}

		/// <summary>The page follows a link: it shows the link and tells NavigateTo.</summary>
		public void FollowLink(string url)
		{
			if (view == null)
				return;
			view.Load(url);
			Listener.RaiseNavigateTo(url);
		}
	}
}
