// Stand-in for the platform: a process the platform runs on a schedule.
using System.Threading.Tasks;

namespace CALRIBEX.LANVARO.Workflow
{
    public interface IPackage
    {
        Task Apply();
    }
}
