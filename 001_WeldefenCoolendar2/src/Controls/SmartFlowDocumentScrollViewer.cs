/*
 * Acts as a FlowDocumentScrollViewer that skips its own mouse-wheel handling while its vertical
 * scrollbar is not shown. OnApplyTemplate keeps the ExtScrollViewer named PART_ContentHost from
 * the template, and OnMouseWheel checks that viewer's computed vertical scrollbar visibility
 * before calling the base handler.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;

namespace Weldefen.Coolendar2.Controls
{
    /// <summary>
    /// Declares the named part this control expects from its template.
    /// </summary>
    [TemplatePart(Name = "PART_ContentHost", Type = typeof(ExtScrollViewer))]
    public class SmartFlowDocumentScrollViewer : FlowDocumentScrollViewer
    {
        static SmartFlowDocumentScrollViewer()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SmartFlowDocumentScrollViewer), new FrameworkPropertyMetadata(typeof(SmartFlowDocumentScrollViewer)));
        }

        private ExtScrollViewer contentHost;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Becomes null if the template has no part by that name or it is not an
            // ExtScrollViewer; wheel input is then handled as usual.
            contentHost = GetTemplateChild("PART_ContentHost") as ExtScrollViewer;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Base handling is skipped only when the host exists and its vertical bar is hidden or
            // collapsed; the event is not marked handled here.
            if (contentHost != null && contentHost.ComputedVerticalScrollBarVisibility != Visibility.Visible)
                return;

            base.OnMouseWheel(e);
        }
    }
}
