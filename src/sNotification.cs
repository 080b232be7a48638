/// <summary>
/// What a subject passes to its observers' OnNotify: a key and its arguments.
/// </summary>
public struct sNotification
{
    public string Key;
    public object[] args;

    public sNotification(string key, params object[] args)
    {
        Key = key;
        this.args = args;
    }
}
