using System;
using System.Windows;
using System.Windows.Controls;

namespace ValteNor.Toolkit.Controls
{
    /// <summary>
    /// Provides the ability to designate a single StackPanel element as elastic (it will resize to fit available space).
    /// </summary>
    public class ElasticStackPanel : Panel
    {
        /// <summary>
        /// Identifies the IsElastic dependency property.
        /// </summary>
        public static readonly DependencyProperty IsElasticProperty = DependencyProperty.RegisterAttached(
            "IsElastic", 
            typeof(bool), 
            typeof(ElasticStackPanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, OnIsElasticChanged));

        /// <summary>
        /// Identifies the IsSingleElastic dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSingleElasticProperty = DependencyProperty.Register( 
            "IsSingleElastic",
            typeof(bool),
            typeof(ElasticStackPanel),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, OnIsSingleElasticChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="ElasticStackPanel" /> class.
        /// </summary>
        public ElasticStackPanel()
        {
        }

        /// <summary>
        /// Gets a value indicating whether the element has been designated elastic.
        /// </summary>
        /// <param name="obj">The element.</param>
        /// <returns>True if the element is elastic; otherwise false.</returns>
        public static bool GetIsElastic(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsElasticProperty);
        }

        /// <summary>
        /// Sets a value indicating whether the element should be elastic.
        /// </summary>
        /// <param name="obj">The element.</param>
        /// <param name="value">True if the element should be elastic; otherwise false.</param>
        public static void SetIsElastic(DependencyObject obj, bool value)
        {
            obj.SetValue(IsElasticProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether only a single element of the <see cref="ElasticStackPanel" /> is elastic.
        /// </summary>
        public bool IsSingleElastic
        {
            get { return (bool)GetValue(IsSingleElasticProperty); }
            set { SetValue(IsSingleElasticProperty, value); }
        }

        /// <summary>
        /// Measures each child to find the maximum width, and sums the heights of each child element (up to the
        /// passed in size) to detect how much space exists for the elastic item or items.
        /// </summary>
        /// <param name="availableSize">The available size.</param>
        /// <returns>The desired size.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size desiredSize = new Size();
            foreach (UIElement e in InternalChildren)
            {
                // Get the desired size for the element.
                e.Measure(availableSize);
                // Each child is measured against the full available height, so the summed height
                // can exceed it before the clamp below.
                Size childDesiredSize = e.DesiredSize;

                // Update the largest child width during each iteration.
                desiredSize.Width = Math.Max(childDesiredSize.Width, desiredSize.Width);

                // Add the child element's height (it will be bounded by the desired sizes of the others 
                // during arrange) in order to determine how much space is left over for the elastic child.
                desiredSize.Height += childDesiredSize.Height;
            }

            // Constrain the sum of heights to something reasonable (this will be changed during arrange).
            if (desiredSize.Height > availableSize.Height)
            {
                // An infinite available height never triggers this clamp, so the plain sum of
                // child heights is reported in that case.
                desiredSize.Height = availableSize.Height;
            }

            // Return the desired size for the panel.
            return desiredSize;
        }

        /// <summary>
        /// Arranges each child element, assigning elastic children any available height remaining after
        /// fitting inelastic siblings and elastic siblings whose desired height is less than the
        /// available height.
        /// </summary>
        /// <param name="finalSize">The final size.</param>
        /// <returns>The size that was actually used.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElementCollection children = InternalChildren;
            if (children.Count == 0)
            {
                // No children, so use all available space.
                return finalSize;
            }

            // Track desired and actually allocated space for each child
            // Elastic children take no part in the shares below: they get the height left over.
            ArrangeSize[] arrangeSizes = new ArrangeSize[children.Count];
            int index = 0;
            int elasticCount = 0;
            foreach (UIElement e in children)
            {
                arrangeSizes[index].desiredSize = e.DesiredSize;
                arrangeSizes[index].allocatedSize = e.DesiredSize;
                arrangeSizes[index].allocated = GetIsElastic(e);
                if (arrangeSizes[index].allocated)
                {
                    elasticCount++;
                }

                index++;
            }

            // Working area for remaining unallocated space
            double remainingHeight = finalSize.Height;

            // Working remainder item count, initially the number of inelastic children
            int remaining = children.Count - elasticCount;

            // Initial height is remaining height divided by item count. Since we're not setting width
            // we can use full available width from ArrangeOverride
            double currentHeight = remainingHeight / remaining;

            // Each pass gives every unallocated child whose desired height fits within the current
            // share its desired height. The height left over is then split evenly among the rest of
            // the inelastic children.
            // Every pass that continues allocates at least one child, so the loop ends after at
            // most children.Count passes. Example: a height of 300 with desired heights 50, 200
            // and 400 gives a share of 100. The 50 child is fixed, the share becomes 250 / 2 =
            // 125, nothing else fits, and the heights are 50, 125 and 125.
            for (; ; )
            {
                // Items allocated during the current pass
                int allocated = 0;

                // Items in this vector with desiredsize > currentSize
                int exceededDesiredSize = 0;

                // Allocate space in each still-unallocated cell
                index = 0;
                for (; index < children.Count; index++)
                {
                    // Don't attempt to allocate more space for already-allocated indices
                    if (!arrangeSizes[index].allocated)
                    {
                        if (arrangeSizes[index].desiredSize.Height <= currentHeight)
                        {
                            // If element desiredsize is within currentsize, preserve the 
                            // allocated available height
                            arrangeSizes[index].allocatedSize = arrangeSizes[index].desiredSize;
                            arrangeSizes[index].allocated = true;

                            // Remove the space from remainingHeight
                            remainingHeight -= arrangeSizes[index].allocatedSize.Height;

                            // Flag that this index has been allocated
                            allocated++;
                        }
                        else
                        {
                            // Increment this counter so we can tell how much to reduce the pool
                            exceededDesiredSize++;

                            // Preserve the desiredsize width since we'll only allocate height
                            arrangeSizes[index].allocatedSize.Width = arrangeSizes[index].desiredSize.Width;
                            // This is overwritten on every pass, so only the share from the final
                            // pass remains.
                            arrangeSizes[index].allocatedSize.Height = currentHeight;
                        }
                    }
                }

                // Indicates the items which were allocated exactly the currentHeight
                if (allocated == 0 || exceededDesiredSize == 0)
                {
                    // We're finished, assign remaining cells currentHeight, which by now equals
                    // remainingHeight / remainingcellcount. This is reached in one of two ways.
                    // Either no child fit the share, leaving each oversized child at the last
                    // share and nothing for elastic children, or every child fit, and the elastic
                    // children split the height left below them (without one it stays empty).
                    double elasticHeight = exceededDesiredSize > 0 || elasticCount == 0 ? 0 : remainingHeight / elasticCount;
                    for (index = 0; index < children.Count; index++)
                    {
                        if (GetIsElastic(children[index]))
                        {
                            arrangeSizes[index].allocatedSize.Height = elasticHeight;
                        }

                        arrangeSizes[index].allocated = true;
                    }

                    break;
                }

                // Remove allocated cells from remaining cells
                remaining -= allocated;

                // Recalculate currentHeight for next pass
                // Recalculate as remainingHeight / remainingCells instead of using currentHeight
                // calculation below in order to avoid accumulated rounding errors
                currentHeight = remainingHeight / remaining;
            }

            // Fit the allocated sizes for each child
            double currentX = 0;
            double currentY = 0;
            index = 0;
            Size cellSize;
            foreach (UIElement c in children)
            {
                // Every child gets the panel's full width regardless of its desired width, and
                // only the height comes from the allocation.
                cellSize = new Size(finalSize.Width, arrangeSizes[index].allocatedSize.Height);
                c.Arrange(new Rect(new Point(currentX, currentY), cellSize));

                // Adjust origin for the next cell
                currentY += cellSize.Height;
                index++;
            }

            // Return the final size to be used.
            return finalSize;
        }

        /// <summary>
        /// Called when the value of the IsElastic property changes.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event data.</param>
        private static void OnIsElasticChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Find the ancestor ElasticStackPanel element.
            ElasticStackPanel parent = UIHelper.FindVisualParent<ElasticStackPanel>(d);

            // Check whether the parent was found, and whether elastic mode is only available for one element.
            if (parent != null && parent.IsSingleElastic)
            {
                parent.ElasticItem(d);
            }
        }

        /// <summary>
        /// Called when the value of the IsSingleElastic property changes.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event data.</param>
        private static void OnIsSingleElasticChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ElasticStackPanel panel = d as ElasticStackPanel;
            // This runs only when the value turns true, and turning it off leaves existing marks
            // alone. The default is true, so creating the panel does not run it. The first child
            // is passed in, but if it is not elastic and another child is, nothing changes. If no
            // child is elastic, the second child, or the only one, is marked.
            if ((bool)e.NewValue && panel.Children.Count > 0)
            {
                // Update an element of the panel to be elastic.
                panel.ElasticItem(panel.Children[0]);
            }
        }

        private void ElasticItem(DependencyObject d)
        {
            // This reads the current value rather than taking it from the event data, so the same
            // method also serves the IsSingleElastic handler.
            bool newState = GetIsElastic(d);
            UIElementCollection c = InternalChildren;
            if (newState)
            {
                // An element has become elastic, so mark all others inelastic.
                foreach (UIElement e in c)
                {
                    if (e != d)
                    {
                        // This re-enters OnIsElasticChanged with false, and that nested
                        // ElasticItem call returns early because d is still elastic.
                        SetIsElastic(e, false);
                    }
                }
            }
            else
            {
                // If there is already an elastic element, do not alter anything.
                foreach (UIElement e in c)
                {
                    if (GetIsElastic(e))
                    {
                        return;
                    }
                }

                // Mark the next item as elastic.
                int index = c.IndexOf(d as UIElement) + 1;
                // IndexOf gives -1 when d is not a direct child, so the first child is chosen in
                // that case. Unmarking the last child wraps to the first, and a lone child is
                // marked elastic again, so it cannot be cleared while IsSingleElastic is true.
                if (index == c.Count)
                {
                    index = 0;
                }

                // Setting true re-enters OnIsElasticChanged, which clears the other children. They
                // are already false here, so no further changes follow.
                SetIsElastic(c[index], true);
            }
        }
    }
}
