/// <summary>
/// Serializable holder for an array of news entries, so a list travels as one object.
/// </summary>
[System.Serializable]
public class NewsCollection
{
    public NewsItem[] news;
}
