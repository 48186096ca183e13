using System.Security.Policy;
using System.Windows.Controls;
using lorsadex.data.study;
using lorsadex.data.patient;
using drabetia.utils.Dbg;
using drabetia.share.utils;

namespace lorsadex.controls
{
}
