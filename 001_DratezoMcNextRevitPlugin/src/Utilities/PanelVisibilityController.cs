/*
 * Subscribes to ViewActivated so the ribbon follows the active document type: document panels show
 * for project documents and family panels for family documents. The handler captures the panel
 * lists and stays attached for the application's lifetime.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace Dratezo.McNext.RevitPlugin.Utilities
{
    public class PanelVisibilityController
    {
        public PanelVisibilityController(IEnumerable<RibbonPanel> documentPanels, IEnumerable<RibbonPanel> familyPanels, UIControlledApplication uiControlledApplication, RevitApplication revitApplication)
        {
            uiControlledApplication.ViewActivated += (sender, args) =>
            {
                var document = args.Document;
                // A null document leaves every panel's visibility unchanged.
                if (document == null) 
                    return;
                foreach (var panel in documentPanels) 
                    panel.Visible = !document.IsFamilyDocument;
                foreach (var panel in familyPanels) 
                    panel.Visible = document.IsFamilyDocument;
            };
        }
    }
}
