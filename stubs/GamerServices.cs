// Stand-in for Microsoft.Xna.Framework.GamerServices, the phone's Xbox Live service (sign-in,
// achievements, leaderboards, the Guide), which MonoGame does not have. It is not a rebuild of
// the service: it signs in one local gamer named after the user's account, keeps what the game
// awards and writes during this run, and reads that back. Every call completes at once.
// The trial check stays in force: IsTrialMode answers true (unpaid) and ShowMarketplace buys
// nothing; only a test may set SimulateTrialMode to false.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
	public enum MessageBoxIcon { None, Error, Warning, Alert }

	public enum LeaderboardKey { BestScoreLifeTime, BestScoreRecent, BestTimeLifeTime, BestTimeRecent }

	class CompletedResult : IAsyncResult
	{
		public object Value;
		private ManualResetEvent done = new ManualResetEvent(true);

		public CompletedResult(object value, AsyncCallback callback, object state)
		{
			Value = value;
			AsyncState = state;
			if(callback != null)
				callback(this);
		}

		public object AsyncState { get; private set; }
		public WaitHandle AsyncWaitHandle { get { return done; } }
		public bool CompletedSynchronously { get { return true; } }
		public bool IsCompleted { get { return true; } }
	}

	public static class Guide
	{
		public static bool SimulateTrialMode = true;

		public static bool IsTrialMode { get { return SimulateTrialMode; } }

		// Nothing is ever shown, so the guide is never in front of the game.
		public static bool IsVisible { get { return false; } }

		public static void ShowMarketplace(PlayerIndex player)
		{
		}

		// The box is dismissed at once: no button was chosen.
		public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
		{
			return new CompletedResult(null, callback, state);
		}

		public static int? EndShowMessageBox(IAsyncResult result)
		{
			return (int?)((CompletedResult)result).Value;
		}

		// The keyboard is closed at once with the default text.
		public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
		{
			return new CompletedResult(defaultText, callback, state);
		}

		public static string EndShowKeyboardInput(IAsyncResult result)
		{
			return (string)((CompletedResult)result).Value;
		}
	}

	public class GamerServicesComponent : GameComponent
	{
		public GamerServicesComponent(Game game) : base(game)
		{
		}

		// The local gamer signs in once the component first runs.
		public override void Update(GameTime gameTime)
		{
			if(SignedInGamer.local == null)
				SignedInGamer.SignIn(new SignedInGamer(Environment.UserName));
		}
	}

	public class Gamer
	{
		public string Gamertag { get; private set; }

		public Gamer(string gamertag)
		{
			Gamertag = gamertag;
		}
	}

	public class SignedInEventArgs : EventArgs
	{
		public SignedInGamer Gamer { get; private set; }

		public SignedInEventArgs(SignedInGamer gamer)
		{
			Gamer = gamer;
		}
	}

	public class SignedInGamer : Gamer
	{
		public static event EventHandler<SignedInEventArgs> SignedIn;
		internal static SignedInGamer local;
		private List<Achievement> earned = new List<Achievement>();

		public SignedInGamer(string gamertag) : base(gamertag)
		{
			LeaderboardWriter = new LeaderboardWriter(this);
		}

		internal static void SignIn(SignedInGamer gamer)
		{
			local = gamer;
			if(SignedIn != null)
				SignedIn(null, new SignedInEventArgs(gamer));
		}

		public LeaderboardWriter LeaderboardWriter { get; private set; }

		public IAsyncResult BeginGetAchievements(AsyncCallback callback, object state)
		{
			return new CompletedResult(new AchievementCollection(new List<Achievement>(earned)), callback, state);
		}

		public AchievementCollection EndGetAchievements(IAsyncResult result)
		{
			return (AchievementCollection)((CompletedResult)result).Value;
		}

		public IAsyncResult BeginAwardAchievement(string key, AsyncCallback callback, object state)
		{
			if(!earned.Exists(a => a.Key == key))
				earned.Add(new Achievement(key, DateTime.Now));
			return new CompletedResult(null, callback, state);
		}

		public void EndAwardAchievement(IAsyncResult result)
		{
		}
	}

	// Only achievements this run awarded are known, so each one is earned; the service's
	// descriptions and gamer scores are not here.
	public class Achievement
	{
		public Achievement(string key, DateTime earnedDateTime)
		{
			Key = key;
			Name = key;
			EarnedDateTime = earnedDateTime;
		}

		public string Key { get; private set; }
		public string Name { get; private set; }
		public string Description { get { return string.Empty; } }
		public string HowToEarn { get { return string.Empty; } }
		public int GamerScore { get { return 0; } }
		public bool IsEarned { get { return true; } }
		public bool DisplayBeforeEarned { get { return true; } }
		public DateTime EarnedDateTime { get; private set; }
	}

	public class AchievementCollection
	{
		private List<Achievement> list;

		internal AchievementCollection(List<Achievement> list)
		{
			this.list = list;
		}

		public int Count { get { return list.Count; } }
		public Achievement this[int index] { get { return list[index]; } }
		public Achievement this[string key] { get { return list.Find(a => a.Key == key) ?? throw new KeyNotFoundException(key); } }
	}

	public struct LeaderboardIdentity
	{
		public LeaderboardKey Key;
		public int GameMode;

		public static LeaderboardIdentity Create(LeaderboardKey key, int gameMode)
		{
			LeaderboardIdentity identity;
			identity.Key = key;
			identity.GameMode = gameMode;
			return identity;
		}
	}

	public class PropertyDictionary
	{
		private Dictionary<string, object> values = new Dictionary<string, object>();

		public int GetValueInt32(string name)
		{
			object value;
			return values.TryGetValue(name, out value) ? Convert.ToInt32(value) : 0;
		}

		public void SetValue(string name, long value)
		{
			values[name] = value;
		}

		public void SetValue(string name, DateTime value)
		{
			values[name] = value;
		}
	}

	public class LeaderboardEntry
	{
		private long rating;

		internal LeaderboardEntry(Gamer gamer)
		{
			Gamer = gamer;
			Columns = new PropertyDictionary();
		}

		public Gamer Gamer { get; private set; }
		public PropertyDictionary Columns { get; private set; }

		// A best-score board keeps the highest rating written, and shows it as BestScore.
		public long Rating
		{
			get { return rating; }
			set
			{
				if(value > rating)
				{
					rating = value;
					Columns.SetValue("BestScore", value);
				}
			}
		}
	}

	public class LeaderboardWriter
	{
		internal static Dictionary<LeaderboardIdentity, List<LeaderboardEntry>> boards = new Dictionary<LeaderboardIdentity, List<LeaderboardEntry>>();
		private Gamer gamer;

		internal LeaderboardWriter(Gamer gamer)
		{
			this.gamer = gamer;
		}

		public LeaderboardEntry GetLeaderboard(LeaderboardIdentity identity)
		{
			List<LeaderboardEntry> board = LeaderboardReader.Board(identity);
			LeaderboardEntry entry = board.Find(e => e.Gamer.Gamertag == gamer.Gamertag);
			if(entry == null)
			{
				entry = new LeaderboardEntry(gamer);
				board.Add(entry);
			}
			return entry;
		}
	}

	public class LeaderboardReader
	{
		private LeaderboardIdentity identity;
		private int pageSize;

		internal static List<LeaderboardEntry> Board(LeaderboardIdentity identity)
		{
			List<LeaderboardEntry> board;
			if(!LeaderboardWriter.boards.TryGetValue(identity, out board))
			{
				board = new List<LeaderboardEntry>();
				LeaderboardWriter.boards[identity] = board;
			}
			return board;
		}

		private LeaderboardReader(LeaderboardIdentity identity, int pageStart, int pageSize)
		{
			this.identity = identity;
			this.pageSize = pageSize;
			Read(pageStart);
		}

		// Rated highest first, one page of pageSize entries from pageStart.
		private void Read(int pageStart)
		{
			List<LeaderboardEntry> board = Board(identity).FindAll(e => e.Rating > 0);
			board.Sort((a, b) => b.Rating.CompareTo(a.Rating));
			PageStart = Math.Max(0, Math.Min(pageStart, board.Count - 1));
			Entries = board.GetRange(PageStart, Math.Min(pageSize, board.Count - PageStart));
			CanPageUp = PageStart > 0;
			CanPageDown = PageStart + pageSize < board.Count;
		}

		public List<LeaderboardEntry> Entries { get; private set; }
		public int PageStart { get; private set; }
		public bool CanPageUp { get; private set; }
		public bool CanPageDown { get; private set; }

		public static IAsyncResult BeginRead(LeaderboardIdentity identity, int pageStart, int pageSize, AsyncCallback callback, object state)
		{
			return new CompletedResult(new LeaderboardReader(identity, pageStart, pageSize), callback, state);
		}

		// The page that holds the gamer, or the first page when the gamer has no entry.
		public static IAsyncResult BeginRead(LeaderboardIdentity identity, Gamer pivotGamer, int pageSize, AsyncCallback callback, object state)
		{
			List<LeaderboardEntry> board = Board(identity).FindAll(e => e.Rating > 0);
			board.Sort((a, b) => b.Rating.CompareTo(a.Rating));
			int index = Math.Max(0, board.FindIndex(e => e.Gamer.Gamertag == pivotGamer.Gamertag));
			return BeginRead(identity, index / pageSize * pageSize, pageSize, callback, state);
		}

		public static LeaderboardReader EndRead(IAsyncResult result)
		{
			return (LeaderboardReader)((CompletedResult)result).Value;
		}

		public IAsyncResult BeginPageUp(AsyncCallback callback, object state)
		{
			Read(PageStart - pageSize);
			return new CompletedResult(null, callback, state);
		}

		public void EndPageUp(IAsyncResult result)
		{
		}

		public IAsyncResult BeginPageDown(AsyncCallback callback, object state)
		{
			Read(PageStart + pageSize);
			return new CompletedResult(null, callback, state);
		}

		public void EndPageDown(IAsyncResult result)
		{
		}
	}
}
