/*
 * A dialog in which the user picks a database configuration from recent, public or company lists
 * held by an OpenVM, which also serves as the DataContext. The constructor binds routed commands
 * to the Browse, OK and Cancel buttons. OK is enabled only while the view model has a SelectedDb;
 * it records the choice as recent and closes with a true DialogResult. Browsing turns off
 * select-on-mouse-up on the three list boxes, and a half-second timer turns it back on.
 * Double-clicking an item selects it in whichever list contains it and then accepts it.
 */
using System.Linq;
using BIT.GraphicElements;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DORRENO.COBie.Core {
  /// <summary>
  /// Interaction logic for Wnd_Open.xaml with <a href="https://www.codeproject.com/Articles/855831/Creating-a-Wizard-using-WPFplusMVVM">ViewModel implemenatation and DataValidation-handling.</a>
  /// </summary>
  public partial class Wnd_Open : Window {


    public OpenVM MyVm { get; }
    private readonly RoutedCommand _cmdBrowse = new RoutedCommand();
    private readonly RoutedCommand _cmdOk = new RoutedCommand();
    private readonly RoutedCommand _cmdCancel = new RoutedCommand();

    public Wnd_Open() {
      InitializeComponent();

      MyVm = new OpenVM();
      DataContext = MyVm;

      // setup command-bindings...
      CommandBinding cb1 = new CommandBinding(_cmdBrowse, exec_Browse, avail_Always);
      // OK uses avail_ValidData, so the button stays disabled until SelectedDb is set, while
      // Browse and Cancel are always available.
      CommandBinding cb2 = new CommandBinding(_cmdOk, exec_OK, avail_ValidData);
      CommandBinding cb3 = new CommandBinding(_cmdCancel, exec_Cancel, avail_Always);
      CommandBindings.Add(cb1);
      CommandBindings.Add(cb2);
      CommandBindings.Add(cb3);
      btn_Browse.Command = _cmdBrowse;
      BtnCancel.Command = _cmdCancel;
      BtnOk.Command = _cmdOk;
    }

    private void exec_Browse(object sender, ExecutedRoutedEventArgs e) {
      if (!(DataContext is OpenVM vm)) { return; }

      // Select-on-mouse-up stays off during Browse and is restored about 500 ms later by
      // Tmr_Elapsed, not as soon as Browse returns.
      BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp(LbRecent, false);
      BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp(LbPublic, false);
      BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp(LbLocal, false);

      vm.Browse();

      // Each browse creates its own timer, and the handler stops and disposes it, so it fires
      // once.
      Timer tmr = new Timer(500);
      tmr.Elapsed += Tmr_Elapsed;
      tmr.Start();
    }
    /// <summary>
    /// Elapsed is raised on a thread-pool thread, so the list boxes are changed only through
    /// Dispatcher.Invoke.
    /// </summary>
    private void Tmr_Elapsed(object sender, ElapsedEventArgs e) {
      if (!(sender is Timer tmr)) { return; }
      tmr.Stop();
      tmr.Dispose();
      Dispatcher.Invoke(() => {
        BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp(LbRecent, true);
        BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp(LbPublic, true);
        BehaviorSelectOnMouseUp.SetShouldSelectItemOnMouseUp(LbLocal, true);
      });
    }

    private void exec_OK(object sender, ExecutedRoutedEventArgs e) {
      // UpdateRecent runs before closing because the caller sees only DialogResult.
      if (DataContext is OpenVM vm) { vm.UpdateRecent(); }
      DialogResult = true; Close();
    }

    private void exec_Cancel(object sender, ExecutedRoutedEventArgs e) {
      DialogResult = false; Close();
    }

    private void avail_Always(object sender, CanExecuteRoutedEventArgs e) {
      e.CanExecute = true; 
      e.Handled = true;
    }

    private void avail_ValidData(object sender, CanExecuteRoutedEventArgs e) {
      e.CanExecute = (DataContext is OpenVM vm) && vm.SelectedDb!=null;
      e.Handled = true;
    }

    /// <summary>https://stackoverflow.com/questions/142918/listbox-with-doubleclick-event</summary>
    private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
      if (!(DataContext is OpenVM vm)) { return; }
      if (!(sender is ListBoxItem lbi)) { return; }
      if (!(lbi.DataContext is SettingsConfiguration cfg)) { return; }
      if (vm.PublicDbs.Contains(cfg)) { vm.SelectedPublic = cfg; }
      else if (vm.CompanyDbs.Contains(cfg)) { vm.SelectedCompany = cfg; }
      else if (vm.RecentDbs.Contains(cfg)) { vm.SelectedRecent = cfg; }
      // If selecting did not make cfg the SelectedDb, for example because it is in none of the
      // lists, the dialog stays open. exec_OK ignores its arguments, so passing nulls is harmless.
      if (vm.SelectedDb != cfg) { return; }
      exec_OK(null, null);
    }

  }

}
