/*
 * Takes mouse-wheel input away from an element and its children and passes it up the visual tree
 * as a new MouseWheel event.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Braroren.Selneren.UI.Behaviors
{
    public class ScrollEventBehavior : Behavior<UIElement>
    {   
        protected override void OnAttached()
        {
            base.OnAttached();
           
            AssociatedObject.PreviewMouseWheel += AssociatedObjectOnPreviewMouseWheel;
        }  
        
        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObjectOnPreviewMouseWheel;
           
            base.OnDetaching();
        }
        
        /// <summary>
        /// Marking the tunnelling preview event handled stops the element's own wheel handling. The
        /// copy is raised from the element as a bubbling MouseWheelEvent, so ancestors receive it
        /// instead. The Handled check skips events another handler already took.
        /// </summary>
        private void AssociatedObjectOnPreviewMouseWheel(object sender, MouseWheelEventArgs eventArgs)
        {
            if (!eventArgs.Handled)
            {
                eventArgs.Handled = true;
                    
                var eventArg = new MouseWheelEventArgs(eventArgs.MouseDevice, eventArgs.Timestamp, eventArgs.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent
                };
                    
                AssociatedObject.RaiseEvent(eventArg);
            }
        }
    }
}
