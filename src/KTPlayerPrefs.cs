/*
 * Wraps Unity PlayerPrefs and saves after every write. Ints and longs are stored as hash, dollar
 * sign, value under a key prefixed with a run-independent hash of the name; reading takes the
 * second dollar-separated segment and returns 0 when it is absent or unparsable. Strings use the
 * raw key, so they never share entries with int or long values, and Reset deletes every stored
 * preference.
 */
using UnityEngine;

public static class KTPlayerPrefs {
	public static void SetInt (string key, int val) {
		PlayerPrefs.SetString (GetKey (key), GetValue (val));
		PlayerPrefs.Save ();
	}

	public static int GetInt(string key){

		return GetActualValue(key);
	}

	public static void SetString (string key, string val) {
		PlayerPrefs.SetString (key, val);
		PlayerPrefs.Save ();
	}

	public static string GetString(string key){
		return PlayerPrefs.GetString(key);
	}

	public static void SetLong (string key, long val) {
		PlayerPrefs.SetString (GetKey (key), GetLongValue (val));
		PlayerPrefs.Save ();
	}
	public static long GetLong(string key){
		return GetActualLongValue(key);
	}

	public static void Reset(){
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}
	
	private static int GetActualValue(string key){
		// A missing key yields text with no dollar sign, which falls through to 0.
		string keyValue = PlayerPrefs.GetString (GetKey (key));
		if (keyValue != null) {
			string[] keyValues = keyValue.Split(new char[]{'$'});
			if(keyValues.Length>1){
				string actualValue = keyValues[1];
				int actualValueInt = 0;
				int.TryParse(actualValue,out actualValueInt);

				return actualValueInt;
			}
		}
		return 0;
	}

	private static long GetActualLongValue(string key){
		string keyValue = PlayerPrefs.GetString (GetKey (key));
		if (keyValue != null) {
			string[] keyValues = keyValue.Split(new char[]{'$'});
			if(keyValues.Length>1){
				string actualValue = keyValues[1];
				long actualValueLong = 0;
				long.TryParse(actualValue,out actualValueLong);
				
				return actualValueLong;
			}
		}
		return 0;
	}

	/// <summary>
	/// The key's hash is computed the same way on every run, so stored keys match after a restart.
	/// </summary>
	private static string GetKey(string key){
		return string.Empty + GetStableHashCode(key) + key;
	}

	/// <summary>
	/// Example: 'a' gives 23*31+97 = 810, so GetKey('a') is '810a'; unchecked lets long keys wrap
	/// instead of throwing.
	/// </summary>
	private static int GetStableHashCode(string key){
		int hash = 23;
		foreach (char c in key) {
			hash = unchecked(hash * 31 + c);
		}
		return hash;
	}
	private static string GetValue(int val){
		// int.GetHashCode is the value itself, so SetInt(k, 5) stores '5$5'.
		return string.Empty + val.GetHashCode() + "$" + val;
	}

	private static string GetLongValue(long val){
		return string.Empty + val.GetHashCode() + "$" + val;
	}
}
