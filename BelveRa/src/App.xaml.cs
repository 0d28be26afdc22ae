using System.Windows;

namespace BelveRa;

public partial class App : Application
{
}
