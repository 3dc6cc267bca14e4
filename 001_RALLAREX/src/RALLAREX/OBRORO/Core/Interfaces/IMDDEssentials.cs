using System.Threading.Tasks;

namespace RALLAREX.OBRORO.Core.Interfaces
{
    public interface IMDDEssentials
    {
        /// <summary>
        /// Open the given url
        /// </summary>
        /// <param name="url"></param>
        Task OpenUrlAsync(string url);
    }
}
