using com.zenmerix;
using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.Rules;
using PotionExplosionDigital.Serialization;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Collections.ObjectModel;
using UnityEngine;


/// <summary>
/// Gestore delle operazioni di salvataggio, copia e trasferimento dati all'interno del gioco.<br/>
/// <br/>
/// Inoltre, si occupa della definizione di strutture dati personalizzate caricate a gioco ma non mantenute nell'istanza, per la sola durata della sessione
/// di gioco, e utilizzate da altri Manager, come la struttura grafica delle associazioni grafiche Pozione-Ingrediente-Effetto del gioco.
/// </summary>
public class DataManager
{
	private static string relativeSavePath;

	public const string PathPrefKey = "PEXSaGa_Path";
	public static string SavePath
	{
		get { return Application.persistentDataPath; }
	}
	private static readonly String saveExt = "pexdat";

	private static DataManager _instance;
	public static DataManager Instance
	{
		get
		{
			if (_instance == null)
				_instance = new DataManager();

			return _instance;
		}
	}

	private DataManager()
	{
	}

	public static string SavedGamesFolder
	{
		get { return Path.GetFullPath(SavePath + "/saves"); }
	}

	/// <summary>
	/// Genera l'Id della partita da salvare basandosi sulla data, i giocatori e la seyome random utilizzata nella generazione della partita in questione.
	/// </summary>
	/// <param name="config">La configurazione da utilizzare per generare l'Id della partita.</param>
	public static string GenerateOfflineMatchId(PEDRulezConfiguration config)
	{
		// The id is the local timestamp, the potion mask, the player count and the low four hex
		// digits of the seed, e.g. seed -1 becomes "FFFFFFFF" and then "FFFF". Two saves of the
		// same configuration within one second get the same name, and the second overwrites the
		// first.
		return string.Format("{0}_{1}_{2}_{3}",
				   DateTime.Now.ToString("yyyyMMddHHmmss"),
				   config.availablePotions,
				   config.playerNum,
				   ((uint)config.randomSeed).ToString("X8").Substring(4));
	}

	/// <summary>
	/// Salva la partita nel formato tipico offline.<br/>
	/// 
	/// Il formato del salvataggio è il seguente:<br/>
	/// - Nel primo blocco viene memorizzato il formato human-readable delle informazioni di gioco come l'ordine di gioco dei giocatori, lo stato attivo,
	///   i punteggi a metà partita (con il contenuto dei campi dati variabili a seconda dei giocatori della partita specifica in salvataggio)
	/// - Nel blocco successivo viene memorizzato il riassunto della <b>GameInstance<b> corrente (attualmente solo vettore di eventi della partita)
	/// - Nel blocco successivo viene memorizzato il riassunto della <b>GameConfiguration<b> corrente
	/// - Nei blocchi successivi vengono memorizzati tutti gli eventi della partita
	/// </summary>
	/// <param name="gInstance">Istanza di gioco che contiene la sequenza dei turni di gioco</param>
	/// <param name="snapshot">Istantanea dello stato di gioco corrente</param>
	/// <param name="matchEventList">Lista di eventi principali della partita corrente (Generata dalla chiamata di <b>PEEventDrivenMatch.GetGameEvents()<b>). Tutte le conseguenze vengono scartate prima del salvataggio</param>
	/// <param name="config">La configurazione di gioco corrente</param>
	public static bool SaveMatch(GameInstance gInstance, PEMatchStateSnapshot snapshot, List<GameEvent> matchEventList, PEDRulezConfiguration config)
	{
		string matchId = gInstance.OfflineMatchId;

		if (String.IsNullOrEmpty(matchId))
		{
			matchId = gInstance.OfflineMatchId = DataManager.GenerateOfflineMatchId(config);
		}

		if (matchId != null)
		{
			//Rimuoviamo le conseguenze dalla lista di eventi
			matchEventList.RemoveAll(delegate(GameEvent e) { return e is Consequence; });

			//Prepariamo i metadati
			PEXGameDetails gameMetadata = DataManager.createGameMetadata(snapshot);

			if (!Directory.Exists(DataManager.SavedGamesFolder))
				Directory.CreateDirectory(DataManager.SavedGamesFolder);

			//Apertura dello StreamWriter
			StreamWriter sw = new StreamWriter(String.Format("{0}/{1}.{2}", DataManager.SavedGamesFolder, matchId, DataManager.saveExt));

			//Scrittura Primary Serialized Structure
			sw.Write(gameMetadata.DEVSerialize());//Informazioni sul numero di giocatori, il numero di token abilità rimasti, lo stato di gioco e la tabella dei punteggi a metà partita nel momento del salvataggio

			//Scrittura della GameInstance serializzata
			sw.Write(gInstance.DEV_Serialize());//Sequenza dei turni finora svolti (attualmente solo vettore di semplici eventi, ma può essere estesa ad aggregazione di elementi)

			//Scrittura della configurazione
			sw.Write(config.Serialize());

			//Scrittura dell'evento
			foreach (GameEvent ge in matchEventList)//Tutta la sequenza degli eventi
			{
				sw.Write(ge.Serialize());
			}

			//Chiusura dello stream
			sw.Close();
		}

		// True once the file is written.
		return matchId != null;
	}

	private static PEXGameDetails createGameMetadata(PEMatchStateSnapshot snapshot)
	{
		return new PEXGameDetails
		{
			activePlayer = snapshot.ActivePlayer,
			playerNum = snapshot.Players.Length,
			scores = snapshot.SimpleScores,
			remainingSkillTokens = snapshot.SkillTokenCountdown
		};
	}

	public static string[] SavedGamesList()
	{
		if (Directory.Exists(SavedGamesFolder))
		{
			string[] all = Directory.GetFiles(SavedGamesFolder, ("*." + DataManager.saveExt));
			// Oldest first: names start with the save time, and the file system gives no order.
			Array.Sort(all, StringComparer.Ordinal);
			return all;
		}

		return new string[] { };
	}

	public static void DeleteMatch(string fullPath)
	{
		if (File.Exists(fullPath))
			File.Delete(fullPath);
	}

	public static void DeleteMatch(GameInstance instance)
	{
		if (instance.OfflineMatchId != null)
		{
			string fullPath = DataManager.SavedGamesFolder + "/" + instance.OfflineMatchId + "." + DataManager.saveExt;

			DeleteMatch(fullPath);
		}
	}

	public static SavedMatch LoadSavedMatchFromPath(string fullPath)
	{
		List<GameEvent> gameEvents = new List<GameEvent>();

		PEDRulezConfiguration configuration = new PEDRulezConfiguration()
		{
			randomSeed = -1,
			startingPlayer = -1
		};
		GameInstance gameInstance = null;
		PEXGameDetails gameDetails = null;

		if (File.Exists(fullPath))
		{
			// The id is taken from the file name rather than from the file contents.
			string matchId = Path.GetFileName(fullPath);
			// Strips the extension to recover the match id, e.g. "20240101120000_63_2_1A2B.pexdat"
			// gives "20240101120000_63_2_1A2B", which is the name SaveMatch and DeleteMatch build.
			matchId = matchId.Substring(0, matchId.Length - Path.GetExtension(matchId).Length);

			using (StreamReader sr = new StreamReader(fullPath))
			{
				List<char> buffer = new List<char>(30);

				// The file is split on '$': when the next character is '$' and the buffer holds
				// text, the buffered chunk is one record and the '$' itself stays in the stream,
				// so it becomes the first character of the next chunk.
				while (sr.Peek() >= 0)
				{
					if (((sr.Peek() == '$') && (buffer.Count > 0)))
					{
						string serializedEvent = new string(buffer.ToArray());
						buffer.Clear();

						// Records are consumed in the order SaveMatch writes them: details, then
						// the instance, then the configuration, then one record per event.
						if (gameDetails == null)
						{
							gameDetails = PEXGameDetails.DEVDeserialize(serializedEvent);
						}
						else if (gameInstance == null)
						{
							gameInstance = GameInstance.DEV_Deserialize(serializedEvent);
						}
						else if (configuration.randomSeed == -1)
						{
							configuration = PotionExplosionDigital.Serialization.RulesSerializationExt.DeserializePERulesConfiguration(serializedEvent);
						}
						else
						{
							gameEvents.Add(PotionExplosionDigital.Serialization.GenericInfrastructureExt.DeserializePEGameEvent(serializedEvent));
						}
					}
					else
					{
						buffer.Add((char)sr.Read());
					}
				}

				// The last record has no following '$' to close it, so it is handled after the
				// loop: as the configuration if none has been read yet, otherwise as the final
				// event.
				if ((configuration.randomSeed == -1) && (buffer.Count > 0))
				{
					string serializedEvent = new string(buffer.ToArray());
					configuration = PotionExplosionDigital.Serialization.RulesSerializationExt.DeserializePERulesConfiguration(serializedEvent);
				}
				else if ((buffer.Count > 0) && configuration.randomSeed != -1 && gameInstance != null)
				{
					string serializedEvent = new string(buffer.ToArray());
					gameEvents.Add(PotionExplosionDigital.Serialization.GenericInfrastructureExt.DeserializePEGameEvent(serializedEvent));
				}

				sr.Close();
			}

			//Aggiungiamo gli eventi alla game instance
			gameInstance.MatchState.AddRange(gameEvents);

			gameInstance.Configuration = configuration;
			gameInstance.GameDetails = gameDetails;
			gameInstance.OfflineMatchId = matchId;

			return new SavedMatch
			{
				matchLog = gameEvents,
				configuration = configuration,
				instance = gameInstance,
				details = gameDetails
			};
		}

		// When the file is missing, the result has no instance and no details, and its
		// configuration carries the -1 seed marker, so callers must check these before use.
		return new SavedMatch { matchLog = null, configuration = new PEDRulezConfiguration { randomSeed = -1 } };
	}

	public static GameInstance LoadSavedGame(string fullPath)
	{
		return DataManager.LoadSavedMatchFromPath(fullPath).instance;
	}

	public static PEXGameDetails SavedGameDetails(string fullPath)
	{
		PEXGameDetails gameDetails = null;

		if (File.Exists(fullPath))
		{
			using (StreamReader sr = new StreamReader(fullPath))
			{
				List<char> buffer = new List<char>(30);

				// Only the first record, the metadata, is needed here, so the loop stops as soon
				// as it has been parsed; a file made of a single record with no '$' after it
				// yields null.
				while (sr.Peek() >= 0)
				{
					if (((sr.Peek() == '$') && (buffer.Count > 0)))
					{
						string serializedEvent = new string(buffer.ToArray());
						buffer.Clear();

						if (gameDetails == null)
						{
							gameDetails = PEXGameDetails.DEVDeserialize(serializedEvent);
							break;
						}

					}
					else
					{
						buffer.Add((char)sr.Read());
					}
				}

				sr.Close();
			}

			return gameDetails;
		}

		return null;
	}

	public static string[] PotionDB()
	{
		string all = ""
		+ "1F300222\n"/*
		*/ + "13122123\n"/*
		*/+ "1F200245\n"/*
		*/+ "13122418\n"/*
		*/ + "23201121\n"/*
		*/+ "2F100322\n"/*
		*/+ "21203214\n"/*
		*/+ "2F320437\n"/*
		*/ + "3F120221\n"/*
		*/+ "33202213\n"/*
		*/+ "3F310245\n"/*
		*/+ "33201247\n"/*
		*/ + "43102110\n"/*
		*/+ "4F320232\n"/*
		*/+ "43121234\n"/*
		*/+ "4F100346\n"/*
		*/ + "5F310221\n"/*
		*/+ "51202123\n"/*
		*/+ "5F300425\n"/*
		*/+ "51202417\n"/*
		*/ + "6F200220\n"/*
		*/+ "63101221\n"/*
		*/+ "6F120243\n"/*
		*/+ "63104126\n"/*
		*/ + "73121121\n"/*
		*/+ "7F200232\n"/*
		*/+ "73202134\n"/*
		*/+ "7F310347\n"/*
		*/ + "81202112\n"/*
		*/+ "8F310324\n"/*
		*/+ "83103126\n"/*
		*/+ "8F200438\n";
		// Trim drops the final newline, so Split gives one entry per line with no empty entry at
		// the end.
		return all.Trim().Split('\n');
	}

	#region Last Configuration Remember
	private const string UsrPrefKey = "PEXAC_USR";
	private const string PswPrefKey = "PEXAC_PSW";

	/// <summary>
	/// Comunica le credenziali di accesso ricordate all'ultimo login
	/// </summary>
	/// <returns><b>s[0]</b>username<br/><b>s[1]</b>hashedPsw<br/></returns>
	public string[] LastCredentials()
	{
		string[] credentials = new string[2];

		credentials[0] = PlayerPrefs.GetString(DataManager.UsrPrefKey, null);
		// An empty stored string is treated the same as a missing key, so callers only need to
		// check for null.
		if (string.IsNullOrEmpty(credentials[0]))
			credentials[0] = null;
		credentials[1] = PlayerPrefs.GetString(DataManager.PswPrefKey, null);
		if (string.IsNullOrEmpty(credentials[1]))
			credentials[1] = null;

		return credentials;
	}

	/// <summary>
	/// Salva il nuovo username e la sequenza hashed collegata alla password hashed per l'utilizzo del servizio di login in autocompilazione
	/// </summary>
	/// <param name="username">id del giocatore online</param>
	/// <param name="cipPsw">Password già elaborata</param>
	public void SaveCredentials(string username, string cipPsw)
	{
		PlayerPrefs.SetString(DataManager.UsrPrefKey, username);
		PlayerPrefs.SetString(DataManager.PswPrefKey, cipPsw);
	}

	/// <summary>
	/// Cancella la password ricordata<br/>
	/// </summary>
	public void ErasePswCredential()
	{
		PlayerPrefs.DeleteKey(PswPrefKey);
	}


	private const string LastPotionConfigPKey = "PEXPRF_LPC";

	/// <summary>
	/// Ultima possibilità di pozioni abilitate nella partita
	/// </summary>
	public int LastPotionConfiguration
	{
		// When nothing is stored yet, the default is 0x3f, which has the low six bits set.
		get { return PlayerPrefs.GetInt(LastPotionConfigPKey, 0x3f); }
		set { PlayerPrefs.SetInt(LastPotionConfigPKey, value); }
	}


	private const string LastRankedConfigPKey = "PEXPRF_LRC";

	/// <summary>
	/// Ultima possibilità di ranking online
	/// </summary>
	public bool LastRankedConfiguration
	{
		get { return Convert.ToBoolean(PlayerPrefs.GetInt(LastRankedConfigPKey, 0)); }
		set { PlayerPrefs.SetInt(LastRankedConfigPKey, Convert.ToInt32(value)); }
	}


	private const string LastTimeLimitConfigPKey = "PEXPRF_LTLC";

	/// <summary>
	/// Ultima possibilità di tempo limite tra i turni
	/// </summary>
	public int LastTimeLimitConfiguration
	{
		get { return PlayerPrefs.GetInt(LastTimeLimitConfigPKey, 0); }
		set { PlayerPrefs.SetInt(LastTimeLimitConfigPKey, value); }
	}


	private const string LastTimeOfflineUsernamePKey = "PEXPRF_LTOUC";

	/// <summary>
	/// Ultimo username offline per ogni COA
	/// </summary>
	public string GetLastTimeOfflineUsernameConfiguration(int coa)
	{
		// Each COA slot has its own key: slot 0 uses the key ending in "0" and defaults to "Player
		// 1".
		return PlayerPrefs.GetString(LastTimeOfflineUsernamePKey + coa, "Player " + (coa + 1));
	}

	public void SetLastTimeOfflineUsernameConfiguration(int coa, string value)
	{
		// Storing an empty name deletes the key, so the next read returns the "Player n" default
		// instead of an empty string.
		if (string.IsNullOrEmpty(value))
			PlayerPrefs.DeleteKey(LastTimeOfflineUsernamePKey + coa);
		else
			PlayerPrefs.SetString(LastTimeOfflineUsernamePKey + coa, value);
	}
	#endregion

	private const string LastChosenLanguagePKey = "PEXPRF_LANG";

	/// <summary>
	/// Lingua scelta dall'utente
	/// </summary>
	public string LastChosenLanguage
	{
		get { return PlayerPrefs.GetString(LastChosenLanguagePKey, Application.systemLanguage.ToString()); }
		set { PlayerPrefs.SetString(LastChosenLanguagePKey, value); }
	}

	private const string LastChosenCoatOfArmsPKey = "PEXPRF_LCOA";

	#region Settings
	private const string SettingsMusicPKey = "PEXSTT_MSX";

	/// <summary>
	/// Impostazione per l'abilitazione della Background Music
	/// </summary>
	public static bool MusicEnabled
	{
		get { return Convert.ToBoolean(PlayerPrefs.GetInt(SettingsMusicPKey, 1)); }
		set { PlayerPrefs.SetInt(SettingsMusicPKey, Convert.ToInt32(value)); }
	}

	private const string SettingsSoundFXPKey = "PEXSTT_SFX";

	/// <summary>
	/// Impostazione per l'abilitazione degli effetti audio del gioco
	/// </summary>
	public static bool SoundEnabled
	{
		get { return Convert.ToBoolean(PlayerPrefs.GetInt(SettingsSoundFXPKey, 1)); }
		set { PlayerPrefs.SetInt(SettingsSoundFXPKey, Convert.ToInt32(value)); }
	}
	#endregion

	private const string FirstUseTutorialRequest = "PEXPRF_TUT";

	/// <summary>
	/// Rende possibile richiedere dove possibile presentare un popup di avvio tutorial alla prima partita offline
	/// </summary>
	public bool ShowFirstUseTutorialRequest
	{
		get { return PlayerPrefs.GetInt(FirstUseTutorialRequest, 1) == 1; }
		set { PlayerPrefs.SetInt(FirstUseTutorialRequest, value ? 1 : 0); }
	}

	#region GraphicResources class
	public static class GraphicResources
	{
		public class DownloadedSprite
		{
			public Sprite result;
			public bool successfulDownload;
		}

		#region MaterialAndProperties

		/// <summary>
		/// These layer indices must match the layers of the potion animator assets that use them.
		/// </summary>
		public static int PotionAnimatorFirstTypeSpecificLayer
		{
			get { return 13; }
		}

		public static int PotionAnimatorFirstRecipeSpecificLayer
		{
			get { return 7; }
		}

		#endregion

		#region CoAs

		public static bool CustomCoatOfArmsAvailable
		{
			get
			{
				return customCoatOfArms != null;
			}
		}

		private static Sprite customCoatOfArms;

		public static string dowAvatarsLocation = Environment.GetEnvironmentVariable("PEX_AVATARS_URL") ?? "http://www.game-portal.example/images/avatars/{0}";
		public static string uploadedAvatarsLocation = Environment.GetEnvironmentVariable("PEX_UPLOADED_AVATARS_URL") ?? "https://cdn.game-portal.example/uploads/avatars/{0}";


		private static Sprite getPlaceholderCoatOfArms()
		{
			return Resources.Load<Sprite>("Shared/Sprites/CoatOfArms/coa_" + CoatOfArms.placeholder);
		}


		/// <summary>
		/// The sources are tried in order: a named default image, then an external location, then
		/// an uploaded id greater than 0. If none is present the result is empty, and the download
		/// that uses it then fails and caches the placeholder.
		/// </summary>
		public static string GetCustomCoatOfArmsDownloadURL(Player player)
		{
			string url = string.Empty;

			if (player != null && player.avatar != null)
			{
				if (!string.IsNullOrEmpty(player.avatar.image)) // Default avatars
				{
					url = string.Format(dowAvatarsLocation, player.avatar.image);
				}
				else if (!string.IsNullOrEmpty(player.avatar.location)) // external avatar.
				{
					url = player.avatar.location;
				}
				else if (player.avatar.id > 0) // User uploaded avatar custom COA
				{
					url = string.Format(uploadedAvatarsLocation, player.avatar.id);
				}
			}

			return url;
		}

		/// <summary>
		/// Restituisce lo Sprite del distintivo collegato all'enumeratore corrispondente del distintivo in base al tipo
		/// </summary>
		/// <param name="coa">
		/// Valore enumeratore che indica il distintivo desiderato
		/// </param>
		public static Sprite GetCoatOfArmsImage(CoatOfArms coa, string customCOAId = null)
		{
			// If we are a custom COA, and since we don't have access to AvatarInfos here, we can only check if there is a custom user id
			// if so, we look up for the cache
			if (coa == CoatOfArms.custom)
			{
				// With no id, the single legacy custom sprite is used if one is set; otherwise the
				// placeholder is returned.
				if (customCOAId == null)
				{
					if (customCoatOfArms != null)
						return customCoatOfArms; // LEGACY: loading a custom coa if none has been selected.

					// Legacy behaviour used to fall back back to the placeholder custom coa
					return getPlaceholderCoatOfArms();
				}
				else
				{
					// If the cache was never created, execution falls through and loads the
					// resource named after the custom value itself.
					if (coaCache != null)
					{
						// Look up the cache
						return coaCache.GetCustomCOA(customCOAId);
					}
				}
			}

			// Other (standard) COAs
			return Resources.Load<Sprite>("Shared/Sprites/CoatOfArms/coa_" + coa);
		}

		public static bool HasCachedCustomCoatOfArms(string customCOAId)
		{
			if (coaCache != null)
			{
				return coaCache.HasCustomCOA(customCOAId);
			}

			return false;
		}

		public static Sprite GetCustomCoatOfArmsImage(string customCOAId = null, bool placeholderFalback = true)
		{
			if (customCOAId == null)
			{
				if (customCoatOfArms != null)
					return customCoatOfArms; // LEGACY: loading a custom coa if none has been selected.

				// Legacy behaviour used to fall back back to the placeholder custom coa
				if (placeholderFalback)
					return getPlaceholderCoatOfArms();
			}
			else
			{
				if (coaCache != null)
				{
					// Look up the cache
					return coaCache.GetCustomCOA(customCOAId, placeholderFalback);
				}
			}
			// This is also reached when an id is given but nothing has been cached yet.
			return placeholderFalback ? getPlaceholderCoatOfArms() : null;
		}

		public static Sprite GetCustomCoatOfArmsImage(int cCOAAlias)
		{
			if (coaCache != null)
			{
				return coaCache.GetAliasValue(cCOAAlias);
			}

			return getPlaceholderCoatOfArms();
		}

		public static IEnumerator UpdateCustomCoatOfArmsImage(Player player, string cacheId)
		{
			// Load the player bitmap, if any
			IEnumerator load = DownloadCustomCoatOfArmsImage(player, cacheId);
			while (load.MoveNext())
				yield return load.Current;
		}

		public static void SaveLastCoatOfArmsConfiguration(CoatOfArms[] coa)
		{
			for (int ctr = 0; ctr < coa.Length; ctr++)
				PlayerPrefs.SetInt(LastChosenCoatOfArmsPKey + ctr, (int)coa[ctr]);
		}

		/// <summary>
		/// When nothing is stored, slot n defaults to the enum value n, so the four slots start
		/// with distinct COAs.
		/// </summary>
		public static CoatOfArms[] GetLastCoatOfArmsConfiguration(int size = 4)
		{
			List<CoatOfArms> coas = new List<CoatOfArms>();
			for (int ctr = 0; ctr < size; ctr++)
				coas.Add((CoatOfArms)PlayerPrefs.GetInt(LastChosenCoatOfArmsPKey + ctr, ctr));

			return coas.ToArray();
		}

		/// <summary>
		/// The coroutine yields once per frame until the request completes; success means an empty
		/// error string, and on failure the result is set back to null.
		/// </summary>
		public static IEnumerator LoadTexture(string url, DownloadedSprite downloadResutls)
		{
			WWW www = new WWW(url);

			while (!www.isDone)
			{
				yield return null;
			}

			downloadResutls.successfulDownload = string.IsNullOrEmpty(www.error);
			if (downloadResutls.successfulDownload)
			{
				downloadResutls.result = Sprite.Create(
					www.texture,
					new Rect(0, 0, www.texture.width, www.texture.height),
						   Vector2.zero);

			}
			else
			{
				downloadResutls.result = null;
			}
		}

		public static IEnumerator DownloadCustomCoatOfArmsImage(string downloadURL, string cacheId)
		{

			DownloadedSprite result = new DownloadedSprite();
			IEnumerator load = LoadTexture(downloadURL, result);
			while (load.MoveNext())
				yield return load.Current;

			if (result.successfulDownload)
			{
				// Put this into cache
				CacheCustomCoatOfArms(cacheId, result.result);
			}
			else
			{
				// A failed download still fills the cache entry with the placeholder, so
				// HasCachedCustomCoatOfArms turns true and the same id is not downloaded again.
				CacheCustomCoatOfArms(cacheId, Resources.Load<Sprite>("Shared/Sprites/CoatOfArms/coa_" + CoatOfArms.placeholder));
			}
		}

		public static IEnumerator DownloadCustomCoatOfArmsImage(Player player, string cacheId)
		{

			DownloadedSprite result = new DownloadedSprite();
			IEnumerator load = LoadTexture(GetCustomCoatOfArmsDownloadURL(player), result);
			while (load.MoveNext())
				yield return load.Current;

			if (result.successfulDownload)
			{
				// Put this into cache
				CacheCustomCoatOfArms(cacheId, result.result);
			}
			else
			{
				CacheCustomCoatOfArms(cacheId, Resources.Load<Sprite>("Shared/Sprites/CoatOfArms/coa_" + CoatOfArms.placeholder));
			}
		}


		/// <summary>
		/// A quick cache for user custom COAs, to avoid loading it each time
		/// </summary>
		private class CustomCOACache
		{
			class CachedCOA
			{
				public Sprite sprite;
				public int fame;
			}

			public CustomCOACache()
			{
				cache = new Dictionary<string, CachedCOA>(10);
				aliases = new CachedCOA[4];
			}

			Dictionary<string, CachedCOA> cache;
			CachedCOA[] aliases;

			private CachedCOA getCachedCOA(string coaId)
			{
				CachedCOA c = null;
				cache.TryGetValue(coaId, out c);
				return c;
			}

			public bool HasCustomCOA(string coaId)
			{
				return cache.ContainsKey(coaId);
			}

			public Sprite GetCustomCOA(string coaId, bool placeholderFalback = true)
			{
				CachedCOA c = getCachedCOA(coaId);
				if (c != null)
				{
					c.fame++;
					return c.sprite;
				}

				// Should not happen in normal circumstances, since we check the absence of the COA before
				if (placeholderFalback)
					return getPlaceholderCoatOfArms();

				return null;
			}

			public void CacheCustomCOA(string coaId, Sprite customCoa)
			{
				CachedCOA c = null;
				// When the id is already cached, only the sprite is replaced and its fame is kept.
				cache.TryGetValue(coaId, out c);

				// Already In the cache, we update the bitmap
				if (c != null)
				{
					c.sprite = customCoa;
					return;
				}

				cache.Add(coaId, new CachedCOA { sprite = customCoa, fame = 10 });
			}

			/// <summary>
			/// An alias refers to the cache entry object itself, so a later CacheCustomCOA for the
			/// same id is seen through the alias. An alias outside 0 to 3 is ignored, and an id
			/// that is not cached stores null.
			/// </summary>
			public void SetAlias(string coaId, int alias)
			{
				if (alias >= 0 && alias < aliases.Length)
				{
					aliases[alias] = getCachedCOA(coaId);
				}
			}

			public Sprite GetAliasValue(int alias)
			{
				if (alias >= 0 && alias < aliases.Length)
				{
					if (aliases[alias] != null)
						return aliases[alias].sprite;
				}

				return getPlaceholderCoatOfArms();
			}
		}

		private static CustomCOACache coaCache;

		public static void CacheCustomCoatOfArms(string cacheId, Sprite coaSprite)
		{
			if (coaCache == null)
				coaCache = new CustomCOACache();

			coaCache.CacheCustomCOA(cacheId, coaSprite);
		}

		public static void SetCustomCoatOfArmsAlias(string cacheId, int alias)
		{
			if (coaCache != null)
			{
				coaCache.SetAlias(cacheId, alias);
			}
		}

		#endregion

		#region Potion Types related data
		public static string PotionTypeName(int potionType)
		{
			return LocalizationManager.LocalizedString("POTION_NAME" + potionType);
		}

		public static string PotionTypeEnglishName(int potionType)
		{
			return ((PEPotionType.Description)potionType).ToString();
		}

		public static Sprite PotionTypeIcon(int potionType, bool big = false)
		{
			if (big)
			{
				return Resources.Load<Sprite>("GameplaySprites/PotionIconsBig/potionIcon_big_" + potionType);
			}

			return Resources.Load<Sprite>("GameplaySprites/Recipe/recipePotionIcon_" + potionType);
		}

		public static Sprite PotionTypeEmbossedIcon(int potionType)
		{
			return Resources.Load<Sprite>("GameplaySprites/EmptyDepotSlot/potionIcon_small_emboss_" + potionType);
		}

		public static Sprite PotionTypeMiniature(int potionType)
		{
			return Resources.Load<Sprite>("GameplaySprites/EndGame/potion_icon_p" + potionType);
		}

		public static RectTransform PotionTypeBrewingTableInstance(int potionType)
		{
			return Resources.Load<RectTransform>("GameplayPrefabs/BrewingTable/potion_" + potionType);
		}

		public static RectTransform PotionTypeStaticBrewingTableInstance(int potionType)
		{
			return Resources.Load<RectTransform>("GameplayPrefabs/_Profile_thumbs/potionBrew_thumb_" + potionType);
		}

		public static RectTransform PotionTypeDepotPreview(int potionType)
		{
			return Resources.Load<RectTransform>("LobbyPrefabs/_PotionSubsetPreview/potionPreview_" + potionType);
		}

		public static string PotionTypeEffectDescription(int potionType)
		{
			return LocalizationManager.LocalizedString("POTION_DESCR" + potionType);
		}

		public static string PotionTypeFlavourDescription(int potionType)
		{
			return LocalizationManager.LocalizedString("POTION_FLAVOUR" + potionType);
		}

		public static RectTransform PotionTypeActivationEffect(int potionType)
		{
			return Resources.Load<RectTransform>("GameplayPrefabs/Shots/p" + potionType + "_shot");
		}

		public static RectTransform DepotPotionGraphicRef(int potionType)
		{
			return Resources.Load<RectTransform>("GameplayPrefabs/Depot/potionDepot_" + potionType);
		}

		public static RectTransform StaticDepotPotionGraphicRef(int potionType, bool isEmpty = false)
		{
			if (isEmpty)
			{
				return Resources.Load<RectTransform>("GameplayPrefabs/_Profile_thumbs/potionEmpty_thumb_" + potionType);
			}
			else
			{
				return Resources.Load<RectTransform>("GameplayPrefabs/_Profile_thumbs/potionFull_thumb_" + potionType);
			}
		}
		#endregion

		#region Ingredients
		public static Sprite RecipeIngredientSprite(int ingredient)
		{
			return Resources.Load<Sprite>("GameplaySprites/Recipe/recipeIcon_" + ingredient);
		}

		public static Sprite RecipeIngredientPrismaticSprite(int ingredient)
		{
			return Resources.Load<Sprite>("GameplaySprites/Recipe/recipeIcon_prismatic_" + ingredient);
		}
		#endregion

		#region Score Sheet - Point element
		public static RectTransform EndGameScoreboardElementPotionRef()
		{
			return Resources.Load<RectTransform>("GameplayPrefabs/EndGame/count_potion");
		}

		public static RectTransform EndGameScoreboardElementSkillTokenRef(bool isOneOfEach)
		{
			string subname = isOneOfEach ? "5" : "3";
			return Resources.Load<RectTransform>("GameplayPrefabs/EndGame/count_skillToken_" + subname);
		}

		public static RectTransform EndGameScoreboardElementProfessorTokenRef()
		{
			return Resources.Load<RectTransform>("GameplayPrefabs/EndGame/count_prof");
		}

		public static RectTransform EndGameScoreboardElementPartialScoreRef()
		{
			return Resources.Load<RectTransform>("GameplayPrefabs/EndGame/count_partialScore");
		}
		#endregion

		#region Profile Thumb
		public static Sprite PresenceIndicatorSprite(PlayerProfileSlotGraphic.OnlineStatus status)
		{
			return Resources.Load<Sprite>("GameplaySprites/Profiles/OnlineIndicator_" + status.ToString());
		}
		#endregion

		#region Popup
		public static GenericPopup InstantiateWarningPopup(RectTransform parent, string title, string message, bool binary = false)
		{
			RectTransform popRef = Resources.Load<RectTransform>(binary ? "LobbyPrefabs/Popup_binary_warning" : "LobbyPrefabs/Popup_simple_warning");
			RectTransform popInstance = UnityEngine.Object.Instantiate<RectTransform>(popRef);
			GenericPopup popContent = popInstance.GetComponentInChildren<GenericPopup>();
			popContent.Title = title;
			popContent.Message = message;

			popInstance.SetParent(parent);
			popInstance.localScale = Vector3.one;
			popInstance.localPosition = Vector3.zero;
			popInstance.offsetMin = Vector2.zero;
			popInstance.offsetMax = Vector2.zero;

			return popContent;
		}

		public static GenericPopup InstantiateInformativePopup(RectTransform parent, string title, string message, bool binary = false)
		{
			RectTransform popRef = Resources.Load<RectTransform>(binary ? "LobbyPrefabs/Popup_binary_info" : "LobbyPrefabs/Popup_simple_info");
			RectTransform popInstance = UnityEngine.Object.Instantiate<RectTransform>(popRef);
			GenericPopup popContent = popInstance.GetComponentInChildren<GenericPopup>();
			popContent.Title = title;
			popContent.Message = message;

			popInstance.SetParent(parent);
			popInstance.localScale = Vector3.one;
			popInstance.localPosition = Vector3.zero;
			popInstance.offsetMin = Vector2.zero;
			popInstance.offsetMax = Vector2.zero;

			return popContent;
		}

		public static GenericPopup InstantiateTutorialPopup(RectTransform parent, Vector2 position,
				   TutorialPopupType kind = TutorialPopupType.dynamic)
		{
			string finalRefPath = "Tutorial/Popup_tutorial_chapter_step";
			switch (kind)
			{
				case TutorialPopupType.static_bottom: finalRefPath += "_" + TutorialPopupType.static_bottom; break;
				case TutorialPopupType.static_left: finalRefPath += "_" + TutorialPopupType.static_left; break;
			}

			RectTransform popRef = Resources.Load<RectTransform>(finalRefPath);
			RectTransform popInstance = UnityEngine.Object.Instantiate<RectTransform>(popRef);

			popInstance.SetParent(parent);
			popInstance.localScale = Vector3.one;
			popInstance.localPosition = position;
			popInstance.offsetMin = Vector2.zero;
			popInstance.offsetMax = Vector2.zero;

			return popInstance.GetComponentInChildren<GenericPopup>();
		}
		#endregion

		#region Filters
		/// <summary>
		/// Filtraggio delle partite per ranking
		/// </summary>
		public static Sprite GetRankedFilterSprite(int filterValue)
		{
			return Resources.Load<Sprite>("Shared/Sprites/Filters/filter_ranked_" + filterValue);
		}
		#endregion

		#region Player status
		public static Sprite GetPlayerPresenceStatusImage(PlayerProfileSlotGraphic.OnlineStatus status)
		{
			// Inactive players use the Online icon here, unlike PresenceIndicatorSprite, which has
			// no such mapping.
			if (status == PlayerProfileSlotGraphic.OnlineStatus.Inactive)
				status = PlayerProfileSlotGraphic.OnlineStatus.Online;

			return Resources.Load<Sprite>("GameplaySprites/Profiles/OnlineIndicator_" + status);
		}
		#endregion
	}

	#endregion


	#region Consistent configurations
	public static class GameConfiguration
	{
		public static readonly int MultiplayerVersion = 10;

		/// <summary>
		/// Limiti di tempo dei turni, in secondi
		/// </summary>
		public static readonly ReadOnlyCollection<int> TimeLimits = new ReadOnlyCollection<int>(new int[] { 
			900, 1800, 
			3600, 7200, 86400, 259200, 604800, 1209600 });
		/// <summary>
		/// Valori convertiti del TimeLimits per l'uso su Multiplayer
		/// </summary>
		public static readonly ReadOnlyCollection<int> TimeLimitsMultiplayer = new ReadOnlyCollection<int>(new int[] { 
			15, 30,
			1, 2, 1, 3, 7, 14 });
		public static readonly int TimeLimitsPossibleValues = TimeLimits.Count;
	}
	#endregion


	#region Filters
	public static class Filters
	{
		public static readonly int RankFilterPossibleValueCount = 3;
		/// <summary>
		/// The extra value is the "all" entry, so there are eight time limits plus one.
		/// </summary>
		public static readonly int TimeSpanFilterPossibleValueCount = GameConfiguration.TimeLimits.Count + 1;

		public static readonly int RankFilterValue_All = 2;
		/// <summary>
		/// This must equal TimeLimits.Count, since index 8 is the one just after the last limit.
		/// </summary>
		public static readonly int TimeSpanFilterValue_All = 8;

		/// <summary>
		/// Array di stringhe pre-calcolate per la localizzazione dei limiti temporali dei turni di una partita
		/// </summary>
		private static string[] timerFileterLocalizedValues;


		public static string GetTimeSpanIndexDescription(int timeSpanIndex)
		{
			if (timeSpanIndex == TimeSpanFilterValue_All)
				return LocalizationManager.LocalizedString("TIMER_VALUE_ALL");

			// Any index other than 8 that falls outside 0 to 7 throws on the list access.
			return GetTimeSpanDescription(GameConfiguration.TimeLimits[timeSpanIndex]);
		}

		public static string GetTimeSpanDescription(int nSeconds)
		{
			// Integer division rounds down, e.g. 259200 s gives 72 hours, which gives 3 days,
			// while 7200 s gives 2 hours.
			int hours = nSeconds / 3600;
			int days = hours / 24;

			if (nSeconds <= 60)
				return string.Format(LocalizationManager.LocalizedString("TIMER_VALUE_MINUTES"), "<1");
			else if (nSeconds <= 3600)
				return string.Format(LocalizationManager.LocalizedString("TIMER_VALUE_MINUTES"), nSeconds / 60);
			else if (hours <= 24)
				return string.Format(LocalizationManager.LocalizedString("TIMER_VALUE_HOURS"), hours);
			return string.Format(LocalizationManager.LocalizedString("TIMER_VALUE_DAYS"), days);
		}

		public static string GetRankedDescription(int rankedIndex)
		{
			switch (rankedIndex)
			{
				case 0: return LocalizationManager.LocalizedString("ONLINE_TEXT_NOTRANKED");
				case 1: return LocalizationManager.LocalizedString("ONLINE_TEXT_RANKED");
				// Index 2 is the "all" value, matching RankFilterValue_All.
				case 2: return LocalizationManager.LocalizedString("ONLINE_FILTER_TEXT_ALL");
				default: return string.Empty;
			}
		}
	}
	#endregion
}
