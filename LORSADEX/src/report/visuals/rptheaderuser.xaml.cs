/*
 * Hosts the report header for a page, backed by an rptHeaderUserVM held as the DataContext. The
 * document constructor loads the configured header at once. A .xaml header file from the
 * report-headers folder is parsed and placed in GridExternalHeader, while any other header name
 * becomes a CConfigReportHeader on the view model. After either path, the two header images are
 * loaded into photo caches on the view model.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.Xaml;
using drabetia.share.utils;
using lorsadex.data.common;
using lorsadex.data.config;

namespace lorsadex.report.visuals
{
    public partial class rptHeaderUser : UserControl
    {
		public rptHeaderUser()
		{
			InitializeComponent();
			Init();
		}

		/// <summary>
		/// LoadHeader runs here before any caller can set IgnoreHeaderEnabled, so that flag only
		/// affects later LoadHeader calls.
		/// </summary>
		public rptHeaderUser(CDocument doc) : this()
		{
			ViewModel.Doc = doc;
			LoadHeader();
		}

		public rptHeaderUserVM ViewModel
		{
			get => DataContext as rptHeaderUserVM;
			set => DataContext = value;
		}

		private void Init()
		{
			this.ViewModel = new rptHeaderUserVM();
			this.ViewModel.Doc = null;
			this.IgnoreHeaderEnabled = false;
		}

		public bool IgnoreHeaderEnabled { get; set; }

		/// <summary>
		/// Uses a header supplied by the caller instead of the configuration. A blank font family
		/// on it is set to Calibri, which changes the passed object.
		/// </summary>
		public void LoadHeader(CConfigReportHeader reportHeader)
		{
			ViewModel.ReportHeader = reportHeader;
			LoadImageCache();

			if (reportHeader != null && string.IsNullOrWhiteSpace(reportHeader.FontFamily))
				reportHeader.FontFamily = "Calibri";
		}

		public void LoadHeader()
        {
            try
            {
                // Clears any earlier header so that repeated calls start from an empty state.
                GridExternalHeader.Children.Clear();
				ViewModel.ReportHeader = null;

                CConfigReport? configReport = CGlobalsLORSADEX.ConfigSettings.ConfigReport;
                if (configReport != null)
                {
					if (IgnoreHeaderEnabled || configReport.HeaderEnabled)
					{ 
						if (string.IsNullOrWhiteSpace(configReport.HeaderName) == false)
						{
							// A .xaml header leaves ReportHeader null, so both image caches end up
							// null.
							if (Path.GetExtension(configReport.HeaderName).ToLower() == ".xaml")
							{
								string loadPath = Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirSettingsReportHeaders, configReport.HeaderName);
								if (File.Exists(loadPath))
								{
									using (var buf = new CMyBuf(loadPath))
									{
										var obj = System.Windows.Markup.XamlReader.Load(buf.sharedStreamBegin);
										var el = obj as FrameworkElement;
										if (el != null)
											this.HorizontalAlignment = el.HorizontalAlignment;
										GridExternalHeader.Children.Add(obj as UIElement);
									}
								}
							}
							else
							{
								ViewModel.ReportHeader = new CConfigReportHeader(CGlobalsLORSADEX.DirLORSADEX, configReport.HeaderName);
							}
						}
					}
				}
                LoadImageCache();
			}
            catch (Exception exception)
            {
                // Errors are logged and not rethrown, leaving whatever header state had been
                // reached.
                CLogger.Log.Error(exception);
            }
        }

		private void LoadImageCache()
		{
			ViewModel.PhotoCache0 = LoadImageCache(ViewModel?.ReportHeader?.ImageName0);
			ViewModel.PhotoCache2 = LoadImageCache(ViewModel?.ReportHeader?.ImageName2);
		}

		private static PhotoCache LoadImageCache(string? imageName)
		{
			// A blank name gives a null cache rather than an empty one.
			if (string.IsNullOrWhiteSpace(imageName))
				return null;

			var image = new PhotoCache();
			image.CachedFile = new CCachedFile(Path.Combine(CGlobalsLORSADEX.DirLORSADEX.DirSettingsReportHeaders, imageName), null);
			image.LoadPhotoFromCache();
			return image;
		}
    }
}
