// Stand-in for MahApps.Metro's ProgressRing, which no registry here serves: a plain WPF Control with
// the IsActive property that the browser window sets. It draws nothing.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class ProgressRing : Control
    {
        public bool IsActive { get; set; }
    }
}
