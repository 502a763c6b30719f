using System.Data.SqlTypes;
using System.Security.RightsManagement;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using ZaltaLio.Classes;
using ZaltaLio.Form;

namespace ZaltaLio.UC
{
}
