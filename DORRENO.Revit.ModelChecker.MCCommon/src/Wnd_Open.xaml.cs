/*
 * Lets the user pick a configuration XML, either from three list boxes or by browsing to a file,
 * and closes with DialogResult true once a choice is confirmed. The constructor wires three routed
 * commands to the browse, OK and cancel buttons, and OK is enabled only while the view model's
 * SelectedDb is set. Browsing stores the chosen file as SelectedBrowse and refreshes the recent
 * list, and a timer later turns select-on-mouse-up back on for the lists. Both the OK button and a
 * list double-click end in exec_OK, which checks only a browsed file before it updates the recent
 * list and closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BIT.GraphicElements;
using Microsoft.Win32;
using DORRENO.Revit.ModelChecker.MCCommon.Localization;
using DORRENO.Revit.ModelChecker.MCCommon.ViewModel;

namespace DORRENO.Revit.ModelChecker.MCCommon
{
  /// <summary>
  /// Interaction logic for Wnd_Open.xaml
  /// </summary>
  public partial class Wnd_Open : Window
  {
    private readonly RoutedCommand _cmdBrowse = new RoutedCommand();
    private readonly RoutedCommand _cmdOk = new RoutedCommand();
    private readonly RoutedCommand _cmdCancel = new RoutedCommand();
    public Wnd_Open()
    {
      InitializeComponent();
      DataContext = new OpenVM();
      var cmdBrowse = new CommandBinding( _cmdBrowse, exec_Browse, avail_Always );
      // WPF re-queries avail_ValidData, so the OK button greys out whenever SelectedDb becomes
      // null.
      var cmdOk = new CommandBinding( _cmdOk, exec_OK, avail_ValidData );
      var cmdCancel = new CommandBinding( _cmdCancel, exec_Cancel, avail_Always );
      CommandBindings.Add( cmdBrowse );
      CommandBindings.Add( cmdOk );
      CommandBindings.Add( cmdCancel );
      btn_Browse.Command = _cmdBrowse;
      BtnCancel.Command = _cmdCancel;
      BtnOk.Command = _cmdOk;
    }
    private void exec_Browse( object sender, ExecutedRoutedEventArgs e )
    {
      var openDialog = new OpenFileDialog
      {
        CheckFileExists = true,
        DefaultExt = ".xml",
        Filter = string.Format( MCResources.DefaultText_XmlFilter, "(*.xml)|*.xml" ),
        Multiselect = false,
        Title = MCResources.Label_OpenConfigTitle
      };
      // Mouse-up selection is off on all three lists while the file dialog is open. On cancel it
      // is restored at once; after a file is picked, the timer below restores it 500 ms later.
      BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp( LbRecent, false );
      BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp( LbPublic, false );
      BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp( LbLocal, false );
      if ( openDialog.ShowDialog() != true )
      {
        BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp( LbRecent, true );
        BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp( LbPublic, true );
        BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp( LbLocal, true );
        return;
      }
      var view = DataContext as OpenVM;
      if ( view != null )
      {
        view.SelectedBrowse = new ConfigurationVM( openDialog.FileName );
        view.UpdateRecent();
      }
      // The timer fires once because its handler stops and disposes it. It raises Elapsed on a
      // thread-pool thread, which is why the handler goes through Dispatcher.Invoke to touch the
      // list boxes.
      var tmr = new System.Timers.Timer( 500 );
      tmr.Elapsed += Tmr_Elapsed;
      tmr.Start();
    }
    private void Tmr_Elapsed( object sender, System.Timers.ElapsedEventArgs e )
    {
      if ( !( sender is System.Timers.Timer tmr ) )
        return;
      tmr.Stop();
      tmr.Dispose();
      // Enable item selection on mouse click again.
      Dispatcher.Invoke( () =>
      {
        BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp( LbRecent, true );
        BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp( LbPublic, true );
        BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp( LbLocal, true );
      } );
    }
    private void exec_OK( object sender, ExecutedRoutedEventArgs e )
    {
      // Checking
      if ( !( DataContext is OpenVM view ) )
        return;
      // Only a browsed file is validated, because this check runs only when SelectedDb is the very
      // object held in SelectedBrowse. Entries picked from the lists skip it. The extension test
      // lowercases first, so "A.XML" passes.
      if ( ReferenceEquals( view.SelectedDb, view.SelectedBrowse ) )
      {
        if ( !File.Exists( view.SelectedDb.FilePath ) || Path.GetExtension( view.SelectedDb.FilePath ).ToLower() != ".xml" )
        {
          AutodeskMessagebox.Show( MCResources.Application_Title_Short, MCResources.Warning_InvalidFileTitle, MCResources.Warning_InvalidFile, AutodeskMessagebox.AutodeskMessageboxImages.Warning, null, AutodeskMessagebox.AutodeskMessageboxResults.OK, AutodeskMessagebox.AutodeskMessageboxResults.OK );
          return;
        }
      }
      // UpdateRecent runs for every confirmed choice, whether browsed or listed, before setting
      // DialogResult closes the window.
      view.UpdateRecent();
      DialogResult = true;
      Close();
    }
    private void exec_Cancel( object sender, ExecutedRoutedEventArgs e )
    {
      DialogResult = false;
      Close();
    }
    private void avail_Always( object sender, CanExecuteRoutedEventArgs e )
    {
      e.CanExecute = true;
      // Setting Handled stops the CanExecute query from routing further up the element tree.
      e.Handled = true;
    }
    private void avail_ValidData( object sender, CanExecuteRoutedEventArgs e )
    {
      e.CanExecute = ( DataContext is OpenVM view ) && view.SelectedDb != null;
      e.Handled = true;
    }
    private void ListBox_PreviewMouseWheel( object sender, MouseWheelEventArgs e )
    {
      if ( !( sender is ListBox lb ) )
        return;
      // Wheel input over any list box is handed to SharedData.PassScrollingEventToParent together
      // with the bubbling MouseWheelEvent.
      SharedData.PassScrollingEventToParent( lb, MouseWheelEvent, e );
    }
    /// <summary>
    /// Occurs when the user presses a listbox item twice with the mouse.
    /// </summary>
    /// <param name="sender">Required by <see cref="RoutedEventHandler"/>.</param>
    /// <param name="e">Required by <see cref="RoutedEventHandler"/>.</param>
    private void ListBoxItem_MouseDoubleClick( object sender, MouseButtonEventArgs e )
    {
      // Checking
      if ( !( DataContext is OpenVM view ) || !( sender is ListBoxItem lbi ) || !( lbi.DataContext is ConfigurationVM config ) )
        return;
      // The user pressed the mouse so we need to select that cell.
      if ( view.PublicChecksets.Contains( config ) )
        view.SelectedPublic = config;
      else if ( view.LocalChecksets.Contains( config ) )
        view.SelectedCompany = config;
      else if ( view.RecentChecksets.Contains( config ) )
        view.SelectedRecent = config;
      // Checking again
      if ( !ReferenceEquals( view.SelectedDb, config ) )
        return;
      // This call is reached only when the clicked item's config became SelectedDb after the list
      // lookup, which checks the public list first, then local, then recent. exec_OK does not read
      // its sender or arguments, so passing nulls does not affect it.
      exec_OK( null, null );
    }
  }
}
