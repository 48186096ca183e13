using System.Security.Policy;
using System.Windows.Controls;
using lorsadex.data.study;
using drabetia.share.utils;

namespace lorsadex.controls
{
}
