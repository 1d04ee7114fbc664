using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class QuestionBuilder
{
	/// <summary>
	/// Picks count distinct random questions of one theme. The picked row is removed, so no
	/// question repeats. If count exceeds the matching rows, Random.Range(0, 0) returns 0 and
	/// indexing the empty list throws.
	/// </summary>
	public static List<Question> CreateQuestions(int theme, int count)
	{
		List<SQLiteAPIRow> mQLiteAPIRows = MainDatabase.mainDatabase.SelectItemFromTable("Questions", "questionID,questionTheme,questionText,reponseQuestion,version", string.Concat("questionTheme = ", theme), -1);
		List<Question> questions = new List<Question>();
		for (int i = 0; i < count; i++)
		{
			int num = UnityEngine.Random.Range(0, mQLiteAPIRows.Count);
			SQLiteAPIRow item = mQLiteAPIRows[num];
			int dataValue = (int)item.FindData("questionID").dataValue;
			int num1 = (int)item.FindData("questionTheme").dataValue;
			string str = AMTools.UnEscapeCharacters((string)item.FindData("questionText").dataValue);
			int num2 = (int)item.FindData("reponseQuestion").dataValue;
			double dataValue1 = (double)item.FindData("version").dataValue;
			Question question = new Question(dataValue, num1, str, num2, "version");
			questions.Add(question);
			// Removing the row keeps later draws unique; the version value read above is not
			// passed on.
			mQLiteAPIRows.Remove(item);
		}
		return questions;
	}
}
