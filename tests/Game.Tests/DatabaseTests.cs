/*
 * Checks the game's SQLite-backed data layer by writing rows through DatabaseHandler.database and
 * reading them back through GameStatus, DatabaseHandler, LevelBuilder and the gold and fuel
 * handlers. Setup comes from GameTest helpers such as StartDatabase, DataDir and Scenes.Api.
 * Calling StartDatabase again after zeroing GameStatus stands in for a restart over the same data
 * folder. Tests that change shared statics, such as GameStatus.currentDLCHash or
 * currentDecorLoadedID, set them back before returning so later tests see the defaults.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DatabaseTests : GameTest
{
	/// <summary>
	/// Builds one row from alternating column names and values, so Row("fuel", 10, "gold", 100)
	/// gives two entries, (fuel, 10) and (gold, 100). An odd argument count makes pairs[i + 1]
	/// throw, and a name that is not a string fails the cast.
	/// </summary>
	static List<SQLiteAPIData> Row(params object[] pairs)
	{
		List<SQLiteAPIData> row = new List<SQLiteAPIData>();
		for (int i = 0; i < pairs.Length; i += 2) row.Add(new SQLiteAPIData((string)pairs[i], pairs[i + 1]));
		return row;
	}

	[Fact]
	public void NewInstallKeepsFuelAndGoldAcrossRestart()
	{
		Scenes.Api();
		StartDatabase();
		Assert.True(SQLiteAPI.databaseCreated);
		Assert.True(File.Exists(Path.Combine(DataDir, "quiz.db")));
		// A fresh database holds no player yet, so loading user infos reports false.
		Assert.False(DatabaseHandler.LoadUserInfos());

		// The player that GeneralLoading registers.
		DatabaseHandler.database.InsertValues("Players", Row("playerName", "anonymous", "playerPassword", "pw", "playerEmail", "", "playerHash", "h1", "facebookID", 0, "fuel", 10, "gold", 100));
		// Setting 250 and then spending 50 leaves 200, which the reload must find. Fuel 30 sits
		// under a capacity of 40.
		GoldHandler.SetGold(250);
		GoldHandler.SpendGold(50);
		FuelHandler.SetFuelCapacity(40);
		FuelHandler.SetFuel(30, true);

		// Zeroing the in-memory values first proves that 200, 30 and 40 come back from the
		// database rather than from statics that survived.
		GameStatus.gold = GameStatus.fuel = GameStatus.maxFuel = 0;
		StartDatabase();
		Assert.True(DatabaseHandler.LoadUserInfos());
		Assert.Equal(200, GameStatus.gold);
		Assert.Equal(30, GameStatus.fuel);
		Assert.Equal(40, GameStatus.maxFuel);
		Assert.Equal("anonymous", SQ.API.Infos.userName);
	}

	[Fact]
	public void SqApiReachesTheInstanceThatAwoke()
	{
		// The second Scenes.Api call checks that a repeated call does not move JALRERA.API or
		// SQ.API off the instance the first call returned.
		SQ_API_Instance api = Scenes.Api();
		Scenes.Api();
		Assert.Same(api, JALRERA.API);
		Assert.Same(api.APP, SQ.API.APP);
		Assert.Same(api.Infos, SQ.API.Infos);
		StartDatabase();
		// Offline, the app hash is the local data version, "0" on a new install.
		Assert.Equal("0", SQ.API.Infos.App_hash);
	}

	[Fact]
	public void GameStatusReadsLevelsWrittenInBatches()
	{
		StartDatabase();
		List<List<SQLiteAPIData>> levels = new List<List<SQLiteAPIData>>();
		List<List<SQLiteAPIData>> unlocks = new List<List<SQLiteAPIData>>();
		for (int n = 1; n <= 5; n++) {
			// universeID (n + 1) / 2 gives 1, 1, 2, 2, 3 for levels 1 to 5, and decorID n / 2
			// gives 0, 1, 1, 2, 2. Only versions h1 to h3 get an unlock row.
			levels.Add(Row("numLevel", n, "universeID", (n + 1) / 2, "decorID", n / 2, "version", "h" + n, "DLCHash", "0"));
			if (n <= 3) unlocks.Add(Row("unlocked", "true", "version", "h" + n));
		}
		// Five rows written in batches of 2 leave a last batch of one, so the count of 5 checked
		// below shows that the odd row is not dropped.
		DatabaseHandler.database.InsertValues("Levels", levels, 2);
		// The unlock rows are matched to levels by their version column.
		DatabaseHandler.database.MutlipleUpdateTable("Levels", unlocks, "version", 2);

		GameStatus.currentDLCHash = "0";
		GameStatus.FetchBiggestLevel();
		// Levels 1 to 3 are unlocked, so the biggest is 3, and the step reached equals level 3's
		// universeID, (3 + 1) / 2 = 2.
		Assert.Equal(3, GameStatus.biggestLevel);
		Assert.Equal(2, GameStatus.lastStepReached);
		GameStatus.currentDecorLoadedID = 2;
		Assert.True(GameStatus.isDecorLoadedLastOfLD);
		// Sets the shared decor id back so later tests do not see decor 2 as loaded.
		GameStatus.currentDecorLoadedID = -1;
		Assert.Equal(5, DatabaseHandler.database.SelectAllFromTable("Levels", string.Empty, -1).Count);
		// The condition "1" matches every row, and descending order puts level 5 first, so the
		// second row read is level 4.
		Assert.Equal(4, DatabaseHandler.database.SelectItemFromTable("Levels", "numLevel", "1 ORDER BY numLevel DESC", 2)[1]["numLevel"].dataValue);

		// No wall follows the furthest level's universe; a pack's wall goes by the pack's progress.
		Assert.False(GameStatus.isBiggestLevelJustBeforeWall);
		// Pack "pk" has level 1 unlocked and level 2 locked, with a wall before level 2. The
		// pack's furthest level, 1, therefore sits just before the wall.
		DatabaseHandler.database.InsertValues("Levels", Row("numLevel", 1, "universeID", 1, "version", "p1", "DLCHash", "pk", "unlocked", "true"));
		DatabaseHandler.database.InsertValues("Levels", Row("numLevel", 2, "universeID", 1, "version", "p2", "DLCHash", "pk"));
		DatabaseHandler.database.InsertValues("Wall", Row("nextLevel", 2, "universeID", 2, "DLCHash", "pk"));
		GameStatus.currentDLCHash = "pk";
		Assert.True(GameStatus.isBiggestLevelJustBeforeWall);
		// Once p2 is unlocked and the biggest level is fetched again, the pack's progress is past
		// the wall.
		DatabaseHandler.database.UpdateTable("Levels", Row("unlocked", "true"), "version = 'p2'");
		GameStatus.FetchBiggestLevel();
		Assert.False(GameStatus.isBiggestLevelJustBeforeWall);
		// Sets the shared pack hash back to the base game for later tests.
		GameStatus.currentDLCHash = "0";
	}

	// Levels built from the local tables: each once, with the disruptor of its theme or none.
	[Fact]
	public void LocalLevelsAreBuiltOnceWithTheirThemesDisruptor()
	{
		StartDatabase();
		List<List<SQLiteAPIData>> levels = new List<List<SQLiteAPIData>>();
		// Levels 1 and 2 belong to theme 1 and level 3 to theme 2. The two themes must not make
		// any level appear twice.
		foreach (int n in new[] { 1, 2, 3 })
			levels.Add(Row("levelID", n, "numLevel", n, "themeID", n == 3 ? 2 : 1, "universeID", 0, "nbQuestions", 3, "uneEtoile", 60000, "deuxEtoile", 40000, "troisEtoile", 25000, "fuelMalus", 1, "version", "h" + n));
		DatabaseHandler.database.InsertValues("Levels", levels, 10);
		foreach (int t in new[] { 1, 2 })
			DatabaseHandler.database.InsertValues("Themes", Row("themeID", t, "themeName", "T" + t, "themeChoix1", "A", "themeChoix2", "B", "version", "t" + t));
		// With no disruptor rows yet, every level gets the "empty" one.
		Assert.Equal(new[] { "empty", "empty", "empty" }, LevelBuilder.CreateListLevels().Select(l => l.perturbateur.code));
		// A disruptor tied to theme 2 reaches only level 3, the one level of that theme.
		DatabaseHandler.database.InsertValues("Perturbateurs", Row("code", "reverse", "quantity", 2, "starModifier", 0, "themeID", 2, "hash", "p1"));
		Assert.Equal(new[] { "empty", "empty", "reverse" }, LevelBuilder.CreateListLevels().Select(l => l.perturbateur.code));
	}

	[Fact]
	public void AnUpdateFileWritesItsNewThemeQuestionAndLevel()
	{
		StartDatabase();
		// The update names one theme (7), one question (70) in that theme and one level (9). None
		// of them carries an unlocked field.
		DatabaseHandler.Update("{\"version\": 2, \"datas\": {\"themes\": [{\"id\": 7, \"name\": \"Fruits\", \"choix1\": \"FRUIT\", \"choix2\": \"LEGUME\", \"version\": 1}], "
			+ "\"questions\": [{\"id\": 70, \"text\": \"CERISE\", \"reponse\": 1, \"theme\": 7, \"version\": 1}], "
			+ "\"levels\": [{\"id\": 9, \"theme\": 7, \"nbQuestions\": 3, \"numLevel\": 1, \"uneEtoile\": 60, \"deuxEtoile\": 40, \"troisEtoile\": 25, \"version\": 1}]}}", DatabaseHandler.database);
		Assert.Equal("Fruits", Assert.Single(DatabaseHandler.themes).name);
		Assert.Equal(7, DatabaseHandler.database.SelectItemFromTable("Questions", "questionTheme", "questionID = 70")[0]["questionTheme"].AsInt);
		// Level 9 comes in unlocked even though the update data gives no unlocked value for it.
		Assert.Equal("true", DatabaseHandler.database.SelectItemFromTable("Levels", "unlocked", "levelID = 9")[0]["unlocked"].AsString);
	}

	[Fact]
	public void FailingStatementReadsAsNoRows()
	{
		// This file has no tables, so both statements fail. The select must give an empty list and
		// the count must give 0, with neither throwing.
		SQLiteAPI db = new SQLiteAPI("empty.db");
		Assert.Empty(db.SelectItemFromTable("Parametres", "value", "key = 'localversion'"));
		Assert.Equal(0, db.CountLinesFromTable("Players", "playerID", string.Empty));
	}
}
