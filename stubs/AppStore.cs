// Stand-in for the app store's billing service (not rebuilt here). It knows the prices its console
// lists and is ready half a second (real time) after it is initialised, as a store takes a moment
// to connect, but it takes no payment: every purchase answers unpaid. Only a test's own call to
// AcceptPaymentsForTesting makes it answer paid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AppStore
{
	public class BillingStore
	{
		/// <summary>The store console's price list: product ID to the price shown to the player.</summary>
		public static readonly Dictionary<string, string> s_Prices = new Dictionary<string, string>();

		private static bool s_AcceptPayments;

		private const float m_SecondsToConnect = 0.5f;
		private float m_TimeReady = float.MaxValue;

		public bool m_Ready
		{
			get { return Time.realtimeSinceStartup >= m_TimeReady; }
		}

		public static void AcceptPaymentsForTesting(bool accept)
		{
			s_AcceptPayments = accept;
		}

		public void Initialise(IEnumerable<string> productIDs)
		{
			m_TimeReady = Time.realtimeSinceStartup + m_SecondsToConnect;
		}

		public string GetLocalisedPrice(string productID)
		{
			return s_Prices.TryGetValue(productID, out string price) ? price : "";
		}

		/// <summary>Calls back with the product and whether it was paid for.</summary>
		public void Purchase(string productID, Action<string, bool> onFinished)
		{
			onFinished(productID, m_Ready && s_AcceptPayments && s_Prices.ContainsKey(productID));
		}
	}
}
