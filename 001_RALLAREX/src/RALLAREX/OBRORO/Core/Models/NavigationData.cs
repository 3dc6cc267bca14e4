namespace RALLAREX.OBRORO.Core.Models
{
    /// <summary>
    /// This is data that we can send along with the navigation call
    /// </summary>
    public class NavigationData
    {
        public string PageKey { get; set; }
        public object Parameter { get; set; }
    }
}
