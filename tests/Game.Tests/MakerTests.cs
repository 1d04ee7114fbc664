/*
 * Checks the text helpers: escaping and unescaping bonus text through a database round trip,
 * removing accents, and hashing joined strings.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class MakerTests : GameTest
{
	const string Label = "Le \"Freeze\" d'Ali & co";

	[Fact]
	public void BonusTextWithQuotesComesBackFromTheDatabase()
	{
		StartDatabase();
		JSONNode node = JSON.Parse("{\"hash\":\"b1\",\"code\":\"freeze\",\"picture\":\"\",\"offers\":[]}");
		node["label"] = Label;
		node["description"] = "Stoppe l'horloge \"net\"";

		// The constructor from JSON writes the row that is read back below.
		new SQ_API_ITEM_Bonus(node);
		SQLiteAPIRow row = DatabaseHandler.database.SelectAllFromTable("BonusOffers", "hash = 'b1'")[0];
		SQ_API_ITEM_Bonus read = new SQ_API_ITEM_Bonus(row, new List<SQLiteAPIRow>());

		// The apostrophe is escaped before storage, and reading the row back restores the text.
		Assert.DoesNotContain("'", row["label"].AsString);
		Assert.Equal(Label, read.label);
		Assert.Equal("Stoppe l'horloge \"net\"", read.description);
	}

	[Fact]
	public void UnEscapeUndoesEscapeEvenOnTextThatLooksEscaped()
	{
		// Includes inputs that already look like entities or doubled quotes, and the empty string.
		foreach (string text in new[] { Label, "&quot;", "&amp;#39;", "a''b\"\"", "" })
			Assert.Equal(text, AMTools.UnEscapeCharacters(AMTools.EscapeCharacters(text)));
	}

	[Fact]
	public void CarNamesLoseTheirAccentsOnly()
	{
		Assert.Equal("VOITURE ELECTRIQUE", AMTools.RemoveDiacritics("Voiture Électrique").ToUpper());
	}

	[Fact]
	public void CkeyIsTheMd5OfTheJoinedStringsInOrder()
	{
		// The strings are joined with no separator, so swapping them changes the hash.
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", AMTools.HashStringArray(new[] { "a", "bc" }));
		Assert.NotEqual(AMTools.HashStringArray(new[] { "fb", "key" }), AMTools.HashStringArray(new[] { "key", "fb" }));
	}
}
