/*
 * Serializable news entry whose name, date, excerpt and url are all plain strings.
 */
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
[System.Serializable]
public class NewsItem
{
    public string name;
    public string date;
    public string excerpt;
    public string url; 
}
