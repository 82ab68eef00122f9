// Part of the stand-in for the game's own server application: version check, accounts, login and
// the lobby's news.
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Battlemass.Common;

namespace Server
{
	public partial class GameServer
	{
		readonly List<Account> accounts = new List<Account>();
		/// <summary>The lobby's news topics, newest first.</summary>
		readonly List<string> newsTopics = new List<string>();

		// The same rules the game checks before it registers.
		static readonly Regex EmailRule = new Regex(@"^.+@[^.].*\.[a-z]{2,10}$", RegexOptions.IgnoreCase);
		static readonly Regex NameRule = new Regex(@"^[\w.-]+$");

		Account FindByEmail(string email)
		{
			return accounts.Find(a => a.Email.Equals(email, System.StringComparison.OrdinalIgnoreCase));
		}

		Account FindByName(string name)
		{
			return accounts.Find(a => a.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));
		}

		void CheckVersion(Request r)
		{
			r.Reply(new Dictionary<byte, object>() { { ParameterCode.Version, Data.GAME_VERSION } });
		}

		void Register(Request r)
		{
			if (!r.Encrypted) {
				r.Refuse("The connection is not encrypted.");
				return;
			}
			string email = r.Get(ParameterCode.Nm, string.Empty).Trim();
			string password = r.Get(ParameterCode.Pw, string.Empty);
			string name = r.Get(ParameterCode.PlayerName, string.Empty).Trim();

			if (email.Length < 5 || !EmailRule.IsMatch(email)) {
				r.Refuse("Invalid e-mail address.");
			}
			else if (password.Length < 4 || password.Length > 32) {
				r.Refuse("The password must have 4 to 32 characters.");
			}
			else if (name.Length < 3 || name.Length > 32 || !NameRule.IsMatch(name)) {
				r.Refuse("The public name must have 3 to 32 letters or numbers.");
			}
			else if (FindByEmail(email) != null) {
				r.Refuse("This e-mail address is already registered.");
			}
			else if (FindByName(name) != null) {
				r.Refuse("The public name " + name + " is already taken.");
			}
			else {
				Account a = new Account();
				a.Id = accounts.Count + 1;
				a.Email = email;
				a.Name = name;
				a.SetPassword(password);
				accounts.Add(a);
				newsTopics.Insert(0, name + " joined the game.");
				if (newsTopics.Count > 10) newsTopics.RemoveAt(10);
				Log.WriteLine("registered " + name + " <" + email + ">");
				r.Reply(null);
			}
		}

		void Login(Request r)
		{
			if (!r.Encrypted) {
				r.Refuse("The connection is not encrypted.");
				return;
			}
			Account a = FindByEmail(r.Get(ParameterCode.Nm, string.Empty).Trim());
			if (a == null || !a.CheckPassword(r.Get(ParameterCode.Pw, string.Empty))) {
				r.Refuse("Wrong e-mail address or password.");
				return;
			}
			if (a.Peer != null && a.Peer != r.Peer) {
				r.Refuse("This account is already logged in.");
				return;
			}
			if (r.Account != null && r.Account != a) {
				LogOut(r.Peer);
			}
			a.Peer = r.Peer;
			r.Peer.Account = a;
			Log.WriteLine("peer " + r.Peer.Number + ": logged in as " + a.Name);
			r.Reply(new Dictionary<byte, object>() {
				{ ParameterCode.PlayerName, a.Name },
				{ ParameterCode.PlayerScore, a.Score },
			});
		}

		/// <summary>
		/// Status lines ("colour digit" + text: 0 red, 1 green, 2 yellow, else grey), the top players
		/// "name,rating;..." and the news topics.
		/// </summary>
		void News(Request r)
		{
			if (!r.LoggedIn()) return;
			Account me = r.Account;

			int online = accounts.FindAll(a => a.Peer != null).Count;
			int waiting = matches.FindAll(m => m.IndexOf(me) >= 0 && m.IndexOf(me) == m.PlayerToMove).Count;
			List<string> lines = new List<string>();
			lines.Add("1Welcome, " + me.Name + ". " + online + (online == 1 ? " player is" : " players are") + " online.");
			lines.Add(waiting > 0 ? "2" + waiting + (waiting == 1 ? " match waits" : " matches wait") + " for your move." : "3No match waits for your move.");
			foreach (string line in me.StatusLines) {
				if (lines.Count < 4) lines.Add(line);
			}

			List<Account> ranked = new List<Account>(accounts);
			ranked.Sort((a, b) => a.Rating != b.Rating ? b.Rating.CompareTo(a.Rating) : string.CompareOrdinal(a.Name, b.Name));
			List<string> top = new List<string>();
			for (int i = 0; i < ranked.Count && i < 10; i++) {
				top.Add(ranked[i].Name + "," + ranked[i].Rating);
			}

			r.Reply(new Dictionary<byte, object>() {
				{ ParameterCode.StatusMessages, lines.ToArray() },
				{ ParameterCode.Top10Players, string.Join(";", top) },
				{ ParameterCode.NewsTopics, newsTopics.ToArray() },
			});
		}

		void ChangePw(Request r)
		{
			if (!r.LoggedIn()) return;
			string newPassword = r.Get(ParameterCode.NewPw, string.Empty);
			if (!r.Account.CheckPassword(r.Get(ParameterCode.Pw, string.Empty))) {
				r.Refuse("The old password is wrong.");
			}
			else if (newPassword.Length < 4 || newPassword.Length > 32) {
				r.Refuse("The new password must have 4 to 32 characters.");
			}
			else {
				r.Account.SetPassword(newPassword);
				r.Reply(null);
			}
		}

		/// <summary>
		/// Gives a known address a new password. The mail that would carry it goes to the log.
		/// </summary>
		void RecoverPw(Request r)
		{
			Account a = FindByEmail(r.Get(ParameterCode.Nm, string.Empty).Trim());
			if (a == null) {
				r.Refuse("This e-mail address is not registered.");
				return;
			}
			string password = RandomNumberGenerator.GetString("abcdefghijkmnpqrstuvwxyz23456789", 8);
			a.SetPassword(password);
			Log.WriteLine("mail to " + a.Email + ": your new password is " + password);
			r.Reply(null);
		}
	}
}
