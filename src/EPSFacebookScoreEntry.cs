/// <summary>
/// One score row holding a name, an id and a score, stored as given.
/// </summary>
public sealed class EPSFacebookScoreEntry {

    public string name; // user + friend names, no trailing space, null means it's the service name
    public long id; // pic url top bit set to display service icon, real values are number, service is 0x8000000000000001 and user is 0x8000000000000000
    public int score;

    public EPSFacebookScoreEntry( string name, long id, int score ) {
        this.name = name;
        this.id = id;
        this.score = score;
    }
}
