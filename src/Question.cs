/// <summary>
/// Serializable record of one quiz question: id, theme number, text, an int answer and a hash.
/// </summary>
[System.Serializable]

public class Question {
	public int questionID;
	public int questionTheme;
	public string questionText;
	public int reponseQuestion;
	public string hash;

    public Question (int questionID, int questionTheme, string questionText, int reponseQuestion, string versionQuestion) {
        this.questionID = questionID;
        this.questionTheme = questionTheme;
        this.questionText = questionText;
        this.reponseQuestion = reponseQuestion;
        // The hash field holds the constructor's versionQuestion argument.
        this.hash = versionQuestion;
    }
}
