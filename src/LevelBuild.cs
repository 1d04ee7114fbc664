/// <summary>
/// Level row paired with its theme ID for matching, beside QuestionBuild and ThemeBuild.
/// </summary>
public class LevelBuild
{
    public int themeID;
    public SQLiteAPIRow row;

    public LevelBuild(int themeID, SQLiteAPIRow row)
    {
        this.themeID = themeID;
        this.row = row;
    }
}
