using ODOTPWWrappers;
using QuanoDex.Models;
using System.Windows;
using Newtonsoft.Json.Bson;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Schema;
using Newtonsoft.Json;
using static System.Collections.Specialized.BitVector32;
using System.Net.Http;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Forms.Design;
using System.IO.Packaging;

namespace QuanoDex.ViewModels
{
    using Microsoft.CSharp.RuntimeBinder;
    using System.Runtime.CompilerServices;
    using System.Xml.XPath;
    using System.Xml.Xsl;

    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
    }
}
