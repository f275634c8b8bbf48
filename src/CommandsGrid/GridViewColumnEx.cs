/*
 * A grid view column with MinWidth and MaxWidth dependency properties that pulls Width back inside
 * those bounds. Any change to Width, MinWidth or MaxWidth calls AutoAdjustWidth, which compares
 * ActualWidth against the bounds and sets Width when it falls outside, returning whether it did.
 * Setting Width from inside the adjustment raises the width change again, and the isAdjustingWidth
 * field is passed by reference to the call that wraps the adjustment.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelteRo.CommandsGrid
{
  public class GridViewColumnEx : GridViewColumn
  {
    private Int32 isAdjustingWidth;

    public static readonly DependencyProperty MinWidthProperty = WpfExtensions.RegisterDependecyProperty<GridViewColumnEx, Double>(x => x.MinWidth);
    public static readonly DependencyProperty MaxWidthProperty = WpfExtensions.RegisterDependecyProperty<GridViewColumnEx, Double>(x => x.MaxWidth);

    public GridViewColumnEx()
    {
      this.HookDependencyPropertyChangedEvent<GridViewColumnEx>(WidthProperty, GridViewColumnEx_WidthChanged);
      this.HookDependencyPropertyChangedEvent<GridViewColumnEx>(MinWidthProperty, GridViewColumnEx_MinWidthChanged);
      this.HookDependencyPropertyChangedEvent<GridViewColumnEx>(MaxWidthProperty, GridViewColumnEx_MaxWidthChanged);
    }

    public Double MinWidth
    {
      get { return (Double)GetValue(MinWidthProperty); }
      set { SetValue(MinWidthProperty, value); }
    }

    public Double MaxWidth
    {
      get { return (Double)GetValue(MaxWidthProperty); }
      set { SetValue(MaxWidthProperty, value); }
    }

    public Boolean AutoAdjustWidth()
    {
      var result = false;
      X.FlaggedAction(ref isAdjustingWidth, () =>
      {
        var minSet = this.MinWidth;
        var maxSet = this.MaxWidth;
        // A bound applies only when it is a positive number; NaN, zero or negative disables it,
        // and with neither bound the method returns false without touching Width.
        bool useMin = !Double.IsNaN(minSet) && minSet > 0;
        bool useMax = !Double.IsNaN(maxSet) && maxSet > 0;
        if (!useMin && !useMax)
        {
          result = false;
          return;
        }

        // The comparison uses ActualWidth, the rendered width, not the Width value.
        var actual = ActualWidth;
        // Example: MinWidth 80, MaxWidth 200: ActualWidth 50 sets Width to 80, 250 sets it to 200,
        // and 120 leaves it and returns false.
        if (useMin)
        {
          if (minSet > actual)
          {
            this.Width = minSet;
            result = true;
            return;
          }
        }

        if (useMax)
        {
          if (maxSet < actual)
          {
            this.Width = maxSet;
            result = true;
            return;
          }
        }
      });
      return result;
    }

    private void GridViewColumnEx_WidthChanged(object sender, EventArgs e)
    {
      AutoAdjustWidth();
    }

    private void GridViewColumnEx_MinWidthChanged(object sender, EventArgs e)
    {
      AutoAdjustWidth();
    }

    private void GridViewColumnEx_MaxWidthChanged(object sender, EventArgs e)
    {
      AutoAdjustWidth();
    }
  }
}
