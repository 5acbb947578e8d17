/*
 * Draws a cloud folder tree as a treemap of the current folder's 20 largest children, in two grid
 * rows whose heights and column widths follow byte sizes. SetFolder loads a root and resets
 * navigation. Clicking a folder tile pushes the current folder on a stack and redraws, while
 * right-click or the back button pops it. Double-clicking a file tile, or clicking the path text,
 * asks the provider for a web link after an unlock check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CloudManager.Providers;
using SmartProtect;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;

namespace CloudManager.Controls
{
	public partial class CloudSmartView : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Folder tiles use this grey at alpha 180, and the yellow replaces it while the pointer is
		/// over a folder tile.
		/// </summary>
		private static readonly Color ColorFolder = (Color)ColorConverter.ConvertFromString("#78909C");
		private static readonly Color ColorFolderHover = (Color)ColorConverter.ConvertFromString("#FFD500");

		/// <summary>
		/// _rootFolder is the tree passed to SetFolder and _currentFolder is the node being drawn.
		/// The stack holds the folders above it in the order they were entered, so its count
		/// decides whether back is enabled.
		/// </summary>
		private CloudFolderItem _rootFolder;
		private CloudFolderItem _currentFolder;
		private readonly Stack<CloudFolderItem> _navigationStack = new Stack<CloudFolderItem>();
		private ICloudStorageProvider _provider;

		public CloudSmartView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The open-online actions return without doing anything until a provider is set.
		/// </summary>
		public void SetProvider(ICloudStorageProvider provider)
		{
			_provider = provider;
		}

		public void SetProviderWebUrl(string webUrl)
		{
			// WebUrl is now handled by provider directly
		}

		/// <summary>
		/// Clearing the stack makes the new root the top level, so back stays disabled until a
		/// folder is entered.
		/// </summary>
		public void SetFolder(CloudFolderItem root)
		{
			var perfSw = Stopwatch.StartNew();
			// Switch from loading overlay to content
			PanelLoading.Visibility = Visibility.Collapsed;
			PanelContent.Visibility = Visibility.Visible;

			_rootFolder = root;
			_currentFolder = root;
			_navigationStack.Clear();

			if (root != null)
			{
				RenderTreemap();
				perfSw.Stop();
			}
		}

		/// <summary>
		/// Show the view in loading/analyzing state.
		/// </summary>
		public void ShowLoading()
		{
			PanelContent.Visibility = Visibility.Collapsed;
			PanelLoading.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Remove deleted files from the current treemap data and re-render.
		/// </summary>
		public void RemoveFiles(List<CloudFile> deletedFiles)
		{
			// Nothing changes when no tree is loaded or the list is empty. Otherwise the tree is
			// updated in place and the folder shown is redrawn, keeping the navigation position.
			if (_rootFolder == null || deletedFiles == null || deletedFiles.Count == 0)
				return;

			// Recalculate tree sizes after removing items
			CloudFolderItem.RemoveFiles(_rootFolder, deletedFiles);

			// Re-render if we're viewing the current folder
			if (_currentFolder != null)
				RenderTreemap();
		}

		/// <summary>
		/// Leaves the content panel showing but hides the grid and the empty-folder text, using the
		/// same 0.3 opacity that RenderTreemap gives a disabled back button.
		/// </summary>
		public void Clear()
		{
			_rootFolder = null;
			_currentFolder = null;
			_navigationStack.Clear();
			TreemapGrid.Children.Clear();
			TreemapGrid.RowDefinitions.Clear();
			TreemapGrid.ColumnDefinitions.Clear();
			TxtPath.Text = "";
			BtnBack.IsEnabled = false;
			GridBack.Opacity = 0.3;
			TxtFolderInfo.Visibility = Visibility.Collapsed;
			TreemapGrid.Visibility = Visibility.Collapsed;
			PanelLoading.Visibility = Visibility.Collapsed;
			PanelContent.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Rebuilds the whole grid from _currentFolder on each call, so every navigation and
		/// removal recreates the tiles and their handlers rather than updating them.
		/// </summary>
		private void RenderTreemap()
		{
			var perf = Stopwatch.StartNew();
			TreemapGrid.Children.Clear();
			TreemapGrid.RowDefinitions.Clear();
			TreemapGrid.ColumnDefinitions.Clear();

			TxtPath.Text = _currentFolder.Path + " (" + Globals.SizeInBytesToString((ulong)_currentFolder.Size, dual: true) + ")";

			bool canGoBack = _navigationStack.Count > 0;
			BtnBack.IsEnabled = canGoBack;
			GridBack.Opacity = canGoBack ? 1.0 : 0.3;

			if (_currentFolder.Children == null || _currentFolder.Children.Count == 0)
			{
				TxtFolderInfo.Visibility = Visibility.Visible;
				TreemapGrid.Visibility = Visibility.Collapsed;
				return;
			}

			TreemapGrid.Visibility = Visibility.Visible;
			TxtFolderInfo.Visibility = Visibility.Collapsed;

			// Get top 20 items by size
			var items = _currentFolder.Children.OrderByDescending(c => c.Size).Take(20).ToList();
			if (items.Count == 0) return;

			// Sizes are summed over the kept items only, so tiles share the full area even when
			// smaller children are dropped. A zero total becomes 1 to avoid division by zero.
			long totalSize = items.Sum(c => c.Size);
			if (totalSize <= 0)
				totalSize = 1;

			// === 2-Row Treemap Algorithm ===
			// Split items into two rows: top row (>=50% of total) and bottom row
			// This creates 2-dimensional space usage for better visibility

			var topRow = new List<CloudFolderItem>();
			var bottomRow = new List<CloudFolderItem>();

			long halfSize = totalSize / 2;
			long topRowSize = 0;

			// Assign items to rows to approximately fill 50/50
			foreach (var item in items)
			{
				// Items arrive largest first and fill the top row until it passes half the total,
				// and the count limit always leaves one item for the bottom row. Example: sizes
				// 60, 30 and 10 give half 50; 60 goes on top, so 30 and 10 go below, giving row
				// heights 0.6 and 0.4. A single item lands alone in the bottom row.
				if (topRowSize < halfSize && topRow.Count < items.Count - 1)
				{
					topRow.Add(item);
					topRowSize += item.Size;
				}
				else
				{
					bottomRow.Add(item);
				}
			}

			// Ensure at least one item in each row (if there are items)
			if (topRow.Count == 0 && bottomRow.Count > 1)
			{
				topRow.Add(bottomRow[0]);
				bottomRow.RemoveAt(0);
			}
			if (bottomRow.Count == 0 && topRow.Count > 1)
			{
				bottomRow.Add(topRow[topRow.Count - 1]);
				topRow.RemoveAt(topRow.Count - 1);
			}

			long topSize = topRow.Sum(c => c.Size);
			long bottomSize = bottomRow.Sum(c => c.Size);
			long totalRowSize = topSize + bottomSize;
			if (totalRowSize <= 0) totalRowSize = 1;

			// Row heights: proportional to their total size
			int rowCount = 0;
			if (topRow.Count > 0) rowCount++;
			if (bottomRow.Count > 0) rowCount++;

			if (topRow.Count > 0)
			{
				// A lone row takes the whole height, and the 0.1 floor keeps a row of tiny items
				// visible next to a dominant one.
				double topHeight = (rowCount == 1) ? 1.0 : (double)topSize / totalRowSize;
				TreemapGrid.RowDefinitions.Add(new RowDefinition
				{
					Height = new GridLength(Math.Max(topHeight, 0.1), GridUnitType.Star)
				});
			}
			if (bottomRow.Count > 0)
			{
				double bottomHeight = (rowCount == 1) ? 1.0 : (double)bottomSize / totalRowSize;
				TreemapGrid.RowDefinitions.Add(new RowDefinition
				{
					Height = new GridLength(Math.Max(bottomHeight, 0.1), GridUnitType.Star)
				});
			}

			// Render top row
			if (topRow.Count > 0)
			{
				var topGrid = BuildRowGrid(topRow);
				Grid.SetRow(topGrid, 0);
				TreemapGrid.Children.Add(topGrid);
			}

			// Render bottom row
			if (bottomRow.Count > 0)
			{
				var bottomGrid = BuildRowGrid(bottomRow);
				// The bottom row moves to grid row 0 when it is the only row.
				Grid.SetRow(bottomGrid, topRow.Count > 0 ? 1 : 0);
				TreemapGrid.Children.Add(bottomGrid);
			}

			perf.Stop();
		}

		// Build a grid for a row of folder items
		private Grid BuildRowGrid(List<CloudFolderItem> items)
		{
			var grid = new Grid();

			long totalSize = items.Sum(c => c.Size);
			if (totalSize <= 0) totalSize = 1;

			for (int i = 0; i < items.Count; i++)
			{
				// Column width proportional to item size → same visual area
				double colWidth = (double)items[i].Size / totalSize;
				// The 0.02 floor keeps tiny items clickable: 1 byte beside 999 bytes would get
				// 0.001 of the width but is drawn at 0.02 stars.
				grid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = new GridLength(Math.Max(colWidth, 0.02), GridUnitType.Star)
				});

				var item = items[i];
				var border = CreateItemBorder(item);
				Grid.SetColumn(border, i);
				grid.Children.Add(border);
			}

			return grid;
		}

		private Border CreateItemBorder(CloudFolderItem item)
		{
			// Folders share one grey at reduced alpha, and files take the color of their category.
			Color catColor = item.IsFolder ? ColorFolder : GetCategoryColor(item.Category);
			SolidColorBrush normalBrush = item.IsFolder
				? new SolidColorBrush(Color.FromArgb(180, catColor.R, catColor.G, catColor.B))
				: new SolidColorBrush(catColor);

			var nameBlock = new TextBlock
			{
				Text = item.Name,
				FontFamily = LorvoTia.Core.Fonts.Bold,
				FontSize = 11,
				Foreground = Brushes.White,
				TextWrapping = TextWrapping.Wrap,
				TextAlignment = TextAlignment.Center,
				TextTrimming = TextTrimming.CharacterEllipsis,
				MaxHeight = 40
			};
			var sizeBlock = new TextBlock
			{
				Text = Globals.SizeInBytesToString((ulong)item.Size, dual: true),
				FontFamily = LorvoTia.Core.Fonts.Light,
				FontSize = 10,
				Foreground = Brushes.White,
				Opacity = 0.8,
				TextAlignment = TextAlignment.Center,
				TextTrimming = TextTrimming.CharacterEllipsis
			};
			var stack = new StackPanel
			{
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Center
			};
			stack.Children.Add(nameBlock);
			stack.Children.Add(sizeBlock);

			var border = new Border
			{
				Margin = new Thickness(2),
				CornerRadius = new CornerRadius(3),
				Background = normalBrush,
				Child = stack,
				Cursor = item.IsFolder ? Cursors.Hand : Cursors.Arrow
			};
			border.ToolTip = item.Name + "\n" + Globals.SizeInBytesToString((ulong)item.Size, dual: true);

			if (item.IsFolder)
			{
				// Hover effect: tint yellow for folders
				border.MouseEnter += (s, e) =>
				{
					border.Background = new SolidColorBrush(ColorFolderHover);
					nameBlock.Foreground = Brushs.Dark;
					sizeBlock.Foreground = Brushs.Dark;
				};
				border.MouseLeave += (s, e) =>
				{
					border.Background = normalBrush;
					nameBlock.Foreground = Brushes.White;
					sizeBlock.Foreground = Brushes.White;
				};

				// Folder click: navigate into
				border.MouseLeftButtonUp += (s, e) =>
				{
					// Pushing before switching lets NavigateBack return to the folder being left.
					// Each tile's own item is captured by the closure, so a click enters that
					// tile's folder.
					if (!item.IsFolder) return;
					_navigationStack.Push(_currentFolder);
					_currentFolder = item;
					RenderTreemap();
				};

				// Right-click: navigate back
				border.MouseRightButtonUp += (s, e) =>
				{
					// Marking the event handled stops it bubbling to enclosing elements, so a
					// parent handler that also calls NavigateBack cannot pop a second level on the
					// same click.
					e.Handled = true;
					NavigateBack();
				};
			}
			else
			{
				// File click: double-click to open online
				border.MouseLeftButtonDown += (s, e) =>
				{
					// Only the second press of a double-click opens the item, and single clicks on
					// files do nothing.
					if (e.ClickCount == 2)
					{
						e.Handled = true;
						OpenItemOnline(item);
					}
				};
			}

			return border;
		}

		private void NavigateBack()
		{
			if (_navigationStack.Count > 0)
			{
				_currentFolder = _navigationStack.Pop();
				RenderTreemap();
			}
		}

		private async void OpenItemOnline(CloudFolderItem item)
		{
			// When locked, the unlock prompt is offered and the state is checked again. The method
			// goes on only if it is now unlocked.
			if (Protector.Instance.State != Protector.eProtectState.Unlocked)
			{
				UnlockableWindow.ClickUnlock();
				if (Protector.Instance.State != Protector.eProtectState.Unlocked)
					return;
			}

			// The provider needs either an id or a path to look up the item.
			if (_provider == null || item == null) return;
			if (string.IsNullOrEmpty(item.Id) && string.IsNullOrEmpty(item.Path))
				return;

			// The method is async void, so provider failures are caught and logged here rather
			// than reaching the caller.
			try
			{
				var webUrl = await _provider.GetItemWebUrlAsync(item.Id, item.Path);
				if (!string.IsNullOrEmpty(webUrl))
					await _provider.OpenInBrowserAsync(webUrl);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error("[FolderView] OpenItemOnline ERROR: " + ex.Message);
			}
		}

		private void TreemapGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			NavigateBack();
		}

		private void BtnBack_Click(object sender, RoutedEventArgs e)
		{
			NavigateBack();
		}

		private void TxtPath_Click(object sender, MouseButtonEventArgs e)
		{
			// At the root path the provider's own web address is opened after the same unlock
			// check, without awaiting the task. Any other folder goes through OpenItemOnline,
			// which does its own checks.
			if (_currentFolder != null && _currentFolder.Path == "/" && _provider != null)
			{
				if (Protector.Instance.State != Protector.eProtectState.Unlocked)
				{
					UnlockableWindow.ClickUnlock();
					if (Protector.Instance.State != Protector.eProtectState.Unlocked)
						return;
				}

				_ = _provider.OpenInBrowserAsync(_provider.WebUrl);
				return;
			}
			OpenItemOnline(_currentFolder);
		}

		/// <summary>
		/// Categories without a case of their own fall back to the Other color.
		/// </summary>
		private Color GetCategoryColor(FileCategory category)
		{
			switch (category)
			{
				case FileCategory.Photos: return LorvoTia.Core.Colors.CategoryPhotos;
				case FileCategory.Videos: return LorvoTia.Core.Colors.CategoryVideos;
				case FileCategory.Documents: return LorvoTia.Core.Colors.CategoryDocuments;
				case FileCategory.Music: return LorvoTia.Core.Colors.CategoryMusic;
				default: return LorvoTia.Core.Colors.CategoryOther;
			}
		}
	}

	public enum eCloudCategory
	{
		Photos,
		Videos,
		Documents,
		Music,
		Other,
		System
	}

	public struct CloudCategory
	{
		public eCloudCategory Id;
		public string DisplayName;
		public long Size;
		public Color Color;
	}
}
