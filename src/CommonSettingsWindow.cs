/*
 * Builds the common-settings editor from Settings.xml and writes changes straight back to that
 * file. BrowseSettings reloads the saved device list into Settings.Instance.SavedDevices and turns
 * each CommonSettings/cs entry into a row: a 0/1 slider when the entry has an On attribute,
 * otherwise a disabled text box with Change, Save and Cancel buttons. Handlers recover a row's
 * entry text by stripping the control-name prefix and use it to find both the XML node and the
 * sibling controls. Slider moves and saves edit the in-memory xmlDoc, save the whole file and call
 * Settings.Instance.Update, while Cancel restores text without saving.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Linq;

namespace CP
{
	/// <summary>
	/// Interaction logic for CommonSettingsWindow.xaml
	/// </summary>
	public partial class CommonSettingsWindow : Window
	{
		/// <summary>
		/// Kept for the window's lifetime so every handler edits and saves the same document
		/// BrowseSettings loaded; each load replaces it.
		/// </summary>
		XmlDocument xmlDoc;

		public CommonSettingsWindow()
		{
			InitializeComponent();
			
			imgBack.Source = SettingsWindow.CreateBitmapSource(Properties.Resources.back);

			// If loading fails for any reason, including a file with no cs entries,
			// Settings.SetSettings is called and the load is retried once; a second failure
			// escapes the constructor.
			try
			{
				BrowseSettings();
			}
			catch
			{
				Settings.SetSettings();
				BrowseSettings();
			} 
		}


		private void BrowseSettings()
		{
			xmlDoc = new XmlDocument();
			// With no resolver, external DTDs or entities referenced by the file are not fetched.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load("Settings.xml");
			XmlNodeList xnl;
			xnl = xmlDoc.SelectNodes("//list/device");

			// Cleared before refilling so a reload never duplicates devices.
			Settings.Instance.SavedDevices.Clear();
			if (xnl.Count != 0)
			{
				foreach (XmlNode xn in xnl)
				{
					DeviceSetting s = new DeviceSetting();
					// Child nodes are read by position: first the sending flag, second receiving,
					// third the name; Convert.ToBoolean accepts only true/false text in any letter
					// case and throws a FormatException on anything else.
					s.Sending = Convert.ToBoolean(xn.ChildNodes.Item(0).InnerText);
					s.Receiving = Convert.ToBoolean(xn.ChildNodes.Item(1).InnerText);
					s.DeviceName = xn.ChildNodes.Item(2).InnerText;

			
					Settings.Instance.SavedDevices.Add(s);
					
				}
			}

			xnl = xmlDoc.SelectNodes("//CommonSettings/cs");
			if (xnl.Count != 0)
			{
				// Rows are 35 units apart because the next top is lb top + 30 + 5, so rows sit at
				// 5, 40, 75 and three rows make the canvas 105 high.
				double top = 5;
				canvas.Children.Clear();
				canvas.Height = 0;
				foreach (XmlNode xn in xnl)
				{
					canvas.Height += 35;

					Label lb = new Label();
					lb.Content = xn.InnerText;
					lb.Height = 30;
					lb.Margin = new Thickness(0, top, 0, 0);
					lb.MouseDown += new MouseButtonEventHandler(lb_MouseDown);
					canvas.Children.Add(lb);

					try //if in xml there is attribute "On", it is a boolean item
					{
						// A missing On attribute makes the indexer return null and the access
						// throw, which selects the text-row branch; an On value bool.Parse rejects
						// does the same.
						bool isToggle = bool.Parse(xn.Attributes["On"].Value);

						Slider slider = new Slider();
						slider.Maximum = 1;
						slider.Minimum = 0;
						slider.Width = 30;
						slider.Height = 30;
						// The entry text becomes part of the element name, so it must be valid as
						// a WPF name, for example without spaces, or setting Name throws.
						slider.Name = "slider" + xn.InnerText;
						slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(sl_ValueChanged);
						slider.MouseDown+=new MouseButtonEventHandler(sl_MouseDown);
						slider.HorizontalAlignment = HorizontalAlignment.Right;
						slider.Margin = new Thickness(0, lb.Margin.Top, -(canvas.Width - slider.Width), 0);
						canvas.Children.Add(slider);

						// The handler is already attached, so setting 1 here fires sl_ValueChanged
						// and saves the file during loading; setting 0 on a new slider changes
						// nothing and fires no event.
						if (isToggle)
							slider.Value = 1;
						else
							slider.Value = 0;
					}
					catch//if in xml there is not "On" items, but  item is change-string
					{
						TextBox tb = new TextBox();

						

						bool isPath = false;

						string s="";

						// An Int attribute marks a numeric row and wins; otherwise String is read
						// and Path must also be present, or the exception leaves BrowseSettings.
						try
						{
							s = xn.Attributes["Int"].Value;
							tb.KeyDown+=new KeyEventHandler(tb_KeyDown);
						}
						catch
						{
							
							s = xn.Attributes["String"].Value;

							if(Convert.ToBoolean(xn.Attributes["Path"].Value))
								isPath = true;
						}


						tb.Text = s;
						tb.Width = 70;
						tb.Height = 20;
						tb.IsEnabled = false;
						tb.Name = "tb" + xn.InnerText;

						// Path rows open a folder picker whenever the box gains focus, which first
						// happens when Change enables and focuses it.
						if(isPath)
							tb.GotFocus+=new RoutedEventHandler(tb_GotFocus);
						
						tb.HorizontalAlignment = HorizontalAlignment.Right;
						tb.Margin = new Thickness(0, lb.Margin.Top+5, -(canvas.Width - tb.Width+17), 0);
						canvas.Children.Add(tb);

						// добавляем кнопочки для управления

						#region BUTTONS
						Button btnChange = new Button();
						btnChange.Content = "C";
						btnChange.Width = 20;
						btnChange.Height = 20;
						btnChange.Name = "btnChange" + xn.InnerText;
						// Change and Cancel share the left margin -tb.Margin.Right + 3 while
						// Save's is 23 smaller, which is why editing widens the box's right margin
						// by 23.
						btnChange.Margin = new Thickness(-tb.Margin.Right+3, tb.Margin.Top, 0, 0);
						btnChange.Click += new RoutedEventHandler(btnChange_Click);
						canvas.Children.Add(btnChange);


						Button btnCancel = new Button();
						btnCancel.Content = "X";
						btnCancel.Visibility = Visibility.Hidden;
						btnCancel.Width = 20;
						btnCancel.Height = 20;
						btnCancel.Name = "btnCancel" + xn.InnerText;
						btnCancel.Margin = new Thickness(-tb.Margin.Right+3, tb.Margin.Top, 0, 0);
						btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
						canvas.Children.Add(btnCancel);

						Button btnSave = new Button();
						btnSave.Content = "S";
						btnSave.Visibility = Visibility.Hidden;
						btnSave.Width = 20;
						btnSave.Height = 20;
						btnSave.Name = "btnSave" + xn.InnerText;
						btnSave.Margin = new Thickness(-tb.Margin.Right - btnSave.Width, tb.Margin.Top, 0, 0);
						btnSave.Click+=new RoutedEventHandler(btnSave_Click);
						canvas.Children.Add(btnSave);
						#endregion 
					}
					top = lb.Margin.Top + lb.Height + 5;
				}
			}
			else
				throw new Exception();
		}

		private void sl_MouseDown(object sender, MouseButtonEventArgs e)
		{
			RemoveFocus(); 
		}

		private void lb_MouseDown(object sender, MouseButtonEventArgs e)
		{
			RemoveFocus(); 
		}

		/// <summary>
		/// The text is replaced only when the dialog returns OK; cancelling it keeps the current
		/// text.
		/// </summary>
		private void tb_GotFocus(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			
			if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				(sender as TextBox).Text = folderBrowserDialog.SelectedPath;
		}

		private void tb_KeyDown(object sender, KeyEventArgs e)
		{
		}


		/// <summary>
		/// Snaps to 0 or 1 around 0.5, e.g. 0.7 becomes 1 and saves On="True"; assigning the
		/// snapped value re-enters this handler once, and that pass saves the same value again.
		/// </summary>
		private void sl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Any text row still being edited is cancelled here, so its unsaved text is dropped.
			RemoveFocus();

			bool ison = false;

			if ((sender as Slider).Value <= 0.5)
			{
				(sender as Slider).Value = 0;
				ison = false;
			}
			else
			{
				(sender as Slider).Value = 1;
				ison = true;
			}

			XmlNodeList xnl;
			xnl = xmlDoc.SelectNodes("//CommonSettings/cs");
			foreach (XmlNode xn in xnl)
			{	
				// Replace strips every occurrence of the prefix, so matching works only for entry
				// texts that do not themselves contain it.
				if(xn.InnerText == (sender as Slider).Name.Replace("slider",""))
				{ 
					xn.Attributes["On"].Value = ison.ToString();
					break;
				}
			}

			
			xmlDoc.Save("Settings.xml");

			Settings.Instance.Update();
		}


		/// <summary>
		/// Ends an edit: disables the box, restores the buttons and margin, then stores the text in
		/// the entry's String attribute or, failing that, its Int attribute.
		/// </summary>
		private void btnSave_Click(object sender, RoutedEventArgs e)
		{

				string xnName = (sender as Button).Name.Replace("btnSave", "");

				// FindLogicalNode searches the window's logical tree by name, which works because
				// each control of a row embeds the same entry text in its name.
				TextBox tb = (TextBox)LogicalTreeHelper.FindLogicalNode(this, "tb" + xnName);
				tb.IsEnabled = false;

				Button btnChange = (Button)LogicalTreeHelper.FindLogicalNode(this, "btnChange" + xnName);
				btnChange.Visibility = Visibility.Visible;

				(sender as Button).Visibility = Visibility.Hidden;
				
				Button btnCancel = (Button)LogicalTreeHelper.FindLogicalNode(this, "btnCancel" + xnName);
				btnCancel.Visibility = Visibility.Hidden;

				// Undoes the +23 shift from btnChange_Click; each Change pairs with exactly one
				// Save or Cancel because those buttons hide themselves afterwards.
				tb.Margin = new Thickness(tb.Margin.Left, tb.Margin.Top, tb.Margin.Right - 23, tb.Margin.Bottom);
				
				// SAVING
				XmlNodeList xnl;
				xnl = xmlDoc.SelectNodes("//CommonSettings/cs");

				foreach (XmlNode xn in xnl)
				{
					if (xn.InnerText == xnName)
					{
						try
						{
							// A missing String attribute throws here and routes the value to Int
							// instead.
							xn.Attributes["String"].Value = tb.Text;
						}
						catch
						{
							uint number;
							// Only whole numbers in uint range pass, e.g. "42" is saved while "-1"
							// or "4294967296" is rejected.
							if (uint.TryParse(tb.Text, out number))
								xn.Attributes["Int"].Value = tb.Text;
							else // not a number: Update could not read it, so the saved value stays
								tb.Text = xn.Attributes["Int"].Value;
						}
						break;
					}
				}


				xmlDoc.Save("Settings.xml");
				Settings.Instance.Update();
		}

		/// <summary>
		/// Discards an edit by restoring the text from the in-memory document, not the file;
		/// nothing is saved.
		/// </summary>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			string xnName = (sender as Button).Name.Replace("btnCancel", "");

			TextBox tb = (TextBox)LogicalTreeHelper.FindLogicalNode(this, "tb" + xnName);
			tb.IsEnabled = false;

			Button btnSave = (Button)LogicalTreeHelper.FindLogicalNode(this, "btnSave" + xnName);


			Button btnChange = (Button)LogicalTreeHelper.FindLogicalNode(this, "btnChange" + xnName);
			btnChange.Visibility = Visibility.Visible;

			btnSave.Visibility = Visibility.Hidden;

			(sender as Button).Visibility = Visibility.Hidden;

			tb.Margin = new Thickness(tb.Margin.Left, tb.Margin.Top, tb.Margin.Right - 23, tb.Margin.Bottom);

			XmlNodeList xnl;
			xnl = xmlDoc.SelectNodes("//CommonSettings/cs");
			foreach (XmlNode xn in xnl)
			{
				if (xn.InnerText == xnName)
				{
					try
					{
						tb.Text= xn.Attributes["String"].Value;
					}
					catch
					{
						tb.Text = xn.Attributes["Int"].Value;
					}
					break;
				}
			}

		}

		/// <summary>
		/// RemoveFocus runs first, so opening one row for editing cancels any other open edit and
		/// only one row is edited at a time.
		/// </summary>
		private void btnChange_Click(object sender, RoutedEventArgs e)
		{
			RemoveFocus();
			string xnName = (sender as Button).Name.Replace("btnChange", "");

			TextBox tb = (TextBox)LogicalTreeHelper.FindLogicalNode(this, "tb" + xnName);
			tb.IsEnabled = true;

			(sender as Button).Visibility = Visibility.Hidden;

			Button btnSave = (Button)LogicalTreeHelper.FindLogicalNode(this, "btnSave" + xnName);
			btnSave.Visibility = Visibility.Visible;

			Button btnCancel = (Button)LogicalTreeHelper.FindLogicalNode(this, "btnCancel" + xnName);
			btnCancel.Visibility = Visibility.Visible;

			tb.Margin = new Thickness(tb.Margin.Left, tb.Margin.Top, tb.Margin.Right+23, tb.Margin.Bottom);

			// Focusing the now-enabled box brings up the folder picker on Path rows.
			tb.Focus();
		}

		
		/// <summary>
		/// Cancels each row whose Cancel button is visible by calling btnCancel_Click with that
		/// button as sender, so clicking outside an edit discards it.
		/// </summary>
		private void RemoveFocus()
		{
			foreach (Object o in LogicalTreeHelper.GetChildren(canvas))
				if (o is Button && (o as Button).Name.Contains("btnCancel") && (o as Button).Visibility == Visibility.Visible)
					btnCancel_Click(o, new RoutedEventArgs());
		}

		#region RemoveFocus
		private void MainGrid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			RemoveFocus();
		}

		private void sviewer_MouseDown(object sender, MouseButtonEventArgs e)
		{
			RemoveFocus();
		}

		private void canvas_MouseDown(object sender, MouseButtonEventArgs e)
		{
			RemoveFocus();
		}

		private void w_MouseDown(object sender, MouseButtonEventArgs e)
		{
			RemoveFocus();
		}
		#endregion

		/// <summary>
		/// Closing writes nothing, so text in an open edit that was not saved is lost.
		/// </summary>
		private void imgBack_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.Close();
		}

		private void imgBack_MouseEnter(object sender, MouseEventArgs e)
		{
			imgBack.Source = SettingsWindow.CreateBitmapSource(Properties.Resources.back2);
		}

		private void imgBack_MouseLeave(object sender, MouseEventArgs e)
		{
			imgBack.Source = SettingsWindow.CreateBitmapSource(Properties.Resources.back);
		}

	}
}
