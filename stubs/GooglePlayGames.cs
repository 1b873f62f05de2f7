// Stand-in for Google Play Games services (a sign-in and leaderboard service, not rebuilt here).
// Activate makes it Unity's active social platform; the local player signs in at once, the scores
// reported to each leaderboard are kept and given back, the player has no friends to list, and the
// leaderboard "UI" is printed to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private readonly LocalPlayer m_LocalUser = new LocalPlayer();
		private readonly Dictionary<string, List<Score>> m_Leaderboards = new Dictionary<string, List<Score>>();

		public static void Activate()
		{
			// A new start of the player (Social.Active cleared) gets a new platform, signed out.
			Social.Active = Social.Active as PlayGamesPlatform ?? new PlayGamesPlatform();
		}

		public ILocalUser localUser
		{
			get { return m_LocalUser; }
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (m_LocalUser.authenticated)
			{
				Board(board).Add(new Score { userID = m_LocalUser.id, value = score, date = DateTime.Now });
			}
			callback(m_LocalUser.authenticated);
		}

		/// <summary>The board's scores, best first.</summary>
		public void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
			callback(Board(leaderboardID).OrderByDescending(s => s.value).ToArray<IScore>());
		}

		public void ShowLeaderboardUI()
		{
			foreach (KeyValuePair<string, List<Score>> board in m_Leaderboards)
			{
				Console.WriteLine("  [Play Games] Leaderboard " + board.Key + ":");
				int rank = 1;
				foreach (Score score in board.Value.OrderByDescending(s => s.value))
				{
					Console.WriteLine("  [Play Games]   " + rank++ + ". " + score.userID + "  " + score.formattedValue);
				}
			}
		}

		private List<Score> Board(string leaderboardID)
		{
			if (!m_Leaderboards.TryGetValue(leaderboardID, out List<Score> scores))
			{
				m_Leaderboards[leaderboardID] = scores = new List<Score>();
			}
			return scores;
		}

		private class Score : IScore
		{
			public string userID { get; set; }
			public long value;
			public DateTime date { get; set; }

			public string formattedValue
			{
				get { return value.ToString(); }
			}
		}

		private class LocalPlayer : ILocalUser
		{
			public bool authenticated { get; private set; }
			public string userName { get { return authenticated ? "LocalPlayer" : ""; } }
			public string id { get { return authenticated ? "player-0001" : "0"; } }
			public bool isFriend { get { return false; } }
			public UserState state { get { return authenticated ? UserState.Online : UserState.Offline; } }
			public IUserProfile[] friends { get; } = new IUserProfile[0];

			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				callback(true);
			}

			public void LoadFriends(Action<bool> callback)
			{
				callback(authenticated);
			}
		}
	}
}
