/*
 * Keeps a list of TrackingObject items with a shared time window and history switch. DrawTrackers
 * passes the window and the switch to every item's Draw.
 */
using System;
using System.Collections;

namespace valneza
{
	public class Trackers
	{
		private System.Collections.ArrayList trackerList;
		public Trackers()
		{
			showHistory = false;
			StartTime = System.DateTime.Now;
			EndTime = System.DateTime.Now;
			trackerList = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Copies the other collection's item references and its time window. ShowHistory is not
		/// copied.
		/// </summary>
		public void Assign(Trackers coll)
		{
			trackerList.Clear();
			for (int i = 0; i < coll.Count; i++)
			{
				trackerList.Add(coll.Items(i));
			}
			StartTime = coll.StartTime;
			EndTime = coll.EndTime;
		}
		private bool showHistory;
		public DateTime StartTime;
		public DateTime EndTime;
		public bool ShowHistory
		{
			get
			{
				return showHistory;
			}
			set
			{
				showHistory = value;
			}
		}

		public int Count
		{
			get
			{
				return trackerList.Count;
			}
		}

		public TrackingObject Items(int index)
		{
			return (TrackingObject)trackerList[index];
		}

		/// <summary>
		/// Returns the first tracker whose key compares equal under culture-sensitive string
		/// comparison, or null when none matches.
		/// </summary>
		public TrackingObject Items(string key)
		{
			for (int i = 0; i < trackerList.Count; i++)
			{
				if (Items(i).trackerKey.CompareTo(key) == 0)
				{
					return Items(i);
				}
			}
			return null;
		}

		public void AddTracker(TrackingObject tracker)
		{
			trackerList.Add(tracker);
		}

		public void ClearTrackers()
		{
			trackerList.Clear();
		}

		public void DrawTrackers(System.Drawing.Graphics g, CoordinateTransformer ct)
		{
			for (int i = 0; i < trackerList.Count; i++)
			{
				Items(i).Draw(g, ct, showHistory, StartTime, EndTime);
			}
		}
	}
}
