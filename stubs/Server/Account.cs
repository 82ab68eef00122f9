// Part of the stand-in for the game's own server application: one registered player, kept in
// memory while the server runs.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Server
{
	public class Account
	{
		public int Id;
		public string Email;
		public string Name;
		public int Rating = 1500;
		public int Wins;
		public int Losses;
		public int Draws;
		public int Quits;

		/// <summary>
		/// The newest status lines ("colour digit" + text) that concern this player, newest first.
		/// </summary>
		public readonly List<string> StatusLines = new List<string>();

		/// <summary>
		/// The link this player is logged in on, or null while offline.
		/// </summary>
		public ClientPeer Peer;

		byte[] salt;
		byte[] passwordHash;

		/// <summary>
		/// The score as the game reads it: "rating,wins,losses,draws,quits".
		/// </summary>
		public string Score {
			get { return Rating + "," + Wins + "," + Losses + "," + Draws + "," + Quits; }
		}

		public void SetPassword(string password)
		{
			salt = RandomNumberGenerator.GetBytes(16);
			passwordHash = Hash(password, salt);
		}

		public bool CheckPassword(string password)
		{
			return password != null && CryptographicOperations.FixedTimeEquals(Hash(password, salt), passwordHash);
		}

		static byte[] Hash(string password, byte[] salt)
		{
			return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 10000, HashAlgorithmName.SHA256, 32);
		}

		public void AddStatusLine(string line)
		{
			StatusLines.Insert(0, line);
			if (StatusLines.Count > 4) StatusLines.RemoveAt(4);
		}

		/// <summary>
		/// Moves both ratings by the Elo rule (K = 32); result is 1 when a won, 0.5 for a draw.
		/// </summary>
		public static void Rate(Account a, Account b, double result)
		{
			double expected = 1.0 / (1.0 + Math.Pow(10.0, (b.Rating - a.Rating) / 400.0));
			int change = (int)Math.Round(32.0 * (result - expected));
			a.Rating += change;
			b.Rating -= change;
		}
	}
}
