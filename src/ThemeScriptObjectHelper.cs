/*
 * Exposes COM-visible methods that JavaScript in the themes web browser calls to navigate themes,
 * open links and highlight map points. Browse calls build a ThemeHistoryAction, from the active
 * theme or from the arguments, and pass it to the imported ThemeWindow, which adds it to history
 * and may serve it from the page cache. The geo call parses a pipe-separated parameter string and
 * asks the imported MapVisualizer to highlight a point. Both dependencies are filled by MEF
 * composition, so they are null until the object has been composed.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using NLog;
using WELNEVEL.MapSuiteEx;

namespace WELNEVEL.LORRAVEX.Plugins.ThemesPlugin
{
    /// <summary>
    /// This is a helper object for ThemesPlugin webbrowser control.
    /// For object interop with JavaScript external events must be exposed on the
    /// class and the class must export a ComVisibile object.
    /// </summary>
    [ComVisible(true)]
    [Export]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ThemeScriptObjectHelper
    {

        static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public ThemeScriptObjectHelper()
        {
        }

        [Import]
        private MapVisualizer _mapVisualizer;

        private ThemeWindow _externalWPF;
        [Import]
        public ThemeWindow ExternalWPF
        {
            get { return _externalWPF; }
            set { _externalWPF = value; }
        }
     
        public void InvokeFromJSBrowseReg(int regid)
        {
            _logger.Trace("Start");
            _logger.Debug(string.Format("regid: {0}", regid));
            // Reg actions always use the active theme's short name and the window's current theme
            // type.
            var action = new ThemeHistoryAction()
            {
                Theme = ExternalWPF.ThemesModel.ActiveTheme.ThemeInfo.ShortName,
                Type = ThemeHistoryAction.ActionType.Reg,
                RegId = regid,
                ThemeType = ExternalWPF.ThemeTypeEnum
            };


            // Named arguments: the action is added to history, may use the page cache, and does
            // not trigger the theme-selection-changed handler.
            ExternalWPF.RunThemeHistoryAction(action, addToHistory: true, useCache: true, themeSelectionChangedHandlerEnabled: false);
            _logger.Trace("End");

        }

        public void InvokeFromJSBrowseDocument(string themeName, string documentName, bool global)
        {
            _logger.Trace("Start");
            _logger.Debug(string.Format("themeName: {0}, documentName: {1}", themeName, documentName));
            if (string.IsNullOrEmpty(themeName))
            {
                //special logic for gthemes is null
                ThemeHistoryAction action;
                // With no theme name, the global flag picks between the fixed "gtheme" theme and
                // the active theme. Global actions leave ThemeType at its default value, which
                // then appears in their Key.
                if (global)
                {
                    action = new ThemeHistoryAction()
                    {
                        Theme = "gtheme",
                        Type = ThemeHistoryAction.ActionType.Document,
                        Document = documentName
                    };
                }
                else
                {
                    action = new ThemeHistoryAction()
                    {
                        Theme = ExternalWPF.ThemesModel.ActiveTheme.ThemeInfo.ShortName,
                        Type = ThemeHistoryAction.ActionType.Document,
                        Document = documentName,
                        ThemeType = ExternalWPF.ThemeTypeEnum
                    };
                }
                ExternalWPF.RunThemeHistoryAction(action, addToHistory: true, useCache: true, themeSelectionChangedHandlerEnabled: false);
            }
            else
            {
                ThemeHistoryAction action;
                action = new ThemeHistoryAction()
                {
                    Theme = themeName,
                    Type = ThemeHistoryAction.ActionType.Document,
                    Document = documentName,
                    ThemeType = ExternalWPF.ThemeTypeEnum
                };
                ExternalWPF.RunThemeHistoryAction(action, addToHistory: true, useCache: true, themeSelectionChangedHandlerEnabled: false);
            }
            _logger.Trace("End");
        }

        public void InvokeFromJSShellOpen(string url)
        {
            _logger.Trace("Start");
            _logger.Debug(string.Format("url: {0}", url));
            if (string.IsNullOrEmpty(url))
            {
                _logger.Warn("Empty url is sent by shellopen");
            }
            else
            {
                // Process.Start passes the string to the operating system shell, which opens it
                // with its default handler.
                Process.Start(url);
            }
            _logger.Trace("End");
        }

        public void InvokeFromJSGeo(string geoParams)
        {
            _logger.Trace("Start");
            _logger.Debug(string.Format("geoParams: {0}", geoParams));
            if (string.IsNullOrEmpty(geoParams))
            {
                _logger.Warn("Empty geoParams is sent by geo");
            }
            else
            {
                // Expects segments such as "x=100|y=200". Each name is trimmed and matched by a
                // case-insensitive prefix, checked in the order map1, map2, x, y, system, so a
                // name like "xpos" also counts as x.
                var strs = geoParams.Split('|');
                string map1;
                string map2;
                int x = 0, y = 0;
                var canX = false; var canY = false;
                string system;
                foreach (var pNameValueStr in strs)
                {
                    var pNameVal = pNameValueStr.Split('=');
                    if (pNameVal[0].Trim().StartsWith("map1", StringComparison.CurrentCultureIgnoreCase))
                    {
                        map1 = pNameVal[1].Trim();
                    }
                    else if (pNameVal[0].Trim().StartsWith("map2", StringComparison.CurrentCultureIgnoreCase))
                    {
                        map2 = pNameVal[1].Trim();
                    }
                    else if (pNameVal[0].Trim().StartsWith("x", StringComparison.CurrentCultureIgnoreCase))
                    {
                        canX = int.TryParse(pNameVal[1].Trim(), out x);
                    }
                    else if (pNameVal[0].Trim().StartsWith("y", StringComparison.CurrentCultureIgnoreCase))
                    {
                        canY = int.TryParse(pNameVal[1].Trim(), out y);
                    }
                    else if (pNameVal[0].Trim().StartsWith("system", StringComparison.CurrentCultureIgnoreCase))
                    {
                        system = pNameVal[1].Trim();
                    }
                }
                // A point is highlighted only if both x and y parsed as integers. Example:
                // "x=100|y=200" highlights (100, 200) in the active theme's SRS, while "x=1.5"
                // fails to parse, so nothing is highlighted.
                if (canX && canY)
                {
                    var point = new TPointShape(x, y, ExternalWPF.ThemesModel.ActiveTheme.SRS);
                    _mapVisualizer.HighligthAtPoint(point);
                }
            }
            _logger.Trace("End");

        }
    }
}
