using UnityEngine;

/// <summary>
/// Static access point; API stays null until something assigns it, and all JALRERA.API calls need
/// it set.
/// </summary>
public static class JALRERA {
    static SQ_API_Instance API_Instance;
    public static SQ_API_Instance API { get { return API_Instance; } set { API_Instance = value; } }
}
