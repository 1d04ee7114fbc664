/*
 * Draws count random questions of one theme from the Questions table of the main database. Each
 * chosen row is removed from the candidate list, so no question appears twice in one result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class QuestionBuilder
{
	public static List<Question> CreateQuestions(int theme, int count)
	{
		List<SQLiteAPIRow> rows = MainDatabase.mainDatabase.SelectItemFromTable("Questions", "questionID,questionTheme,questionText,reponseQuestion,version", string.Concat("questionTheme = ", theme), -1);
		List<Question> questions = new List<Question>();
		// If count exceeds the number of matching rows, Range(0, 0) returns 0 and indexing the
		// emptied list throws.
		for (int i = 0; i < count; i++)
		{
			int index = UnityEngine.Random.Range(0, rows.Count);
			SQLiteAPIRow row = rows[index];
			int questionID = (int)row.FindData("questionID").dataValue;
			int questionTheme = (int)row.FindData("questionTheme").dataValue;
			string questionText = AMTools.UnEscapeCharacters((string)row.FindData("questionText").dataValue);
			int reponseQuestion = (int)row.FindData("reponseQuestion").dataValue;
			double version = (double)row.FindData("version").dataValue;
			Question question = new Question(questionID, questionTheme, questionText, reponseQuestion, "version");
			questions.Add(question);
			rows.Remove(row);
		}
		return questions;
	}
}
