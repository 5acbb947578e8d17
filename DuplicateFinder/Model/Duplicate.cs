/*
 * Groups one original file with the files found to duplicate it. Elements lists the original first
 * and then the duplicates, and Type follows the original. IsSelected reads true only when every
 * duplicate is selected, which is also true for an empty list.
 */
using DuplicateFinder.FileSystem;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DuplicateFinder.Model
{
    public class Duplicate
    {
        public Duplicate(FileInfo Original, List<FileInfo> Duplicates)
        {
            this.Original = Original;
            this.Duplicates = Duplicates;
        }
        public FileInfo Original { get; }
        public List<FileInfo> Duplicates { get; }

        /// <summary>
        /// Built anew on each read, so adding to or removing from the returned collection does not
        /// change the group.
        /// </summary>
        public ObservableCollection<FileInfo> Elements
        {
            get
            {
                ObservableCollection<FileInfo> elements = new ObservableCollection<FileInfo>();
                elements.Add(Original);
                foreach (var dupl in Duplicates)
                {
                    elements.Add(dupl);
                }
                return elements;
            }
        }

        public FileInfo.FileType Type => Original.Type;
        public bool IsSelected
        {
            get
            {
                bool isSelected = true;
                foreach (var dupl in Duplicates)
                {
                    isSelected &= dupl.IsSelected;
                }
                return isSelected;
            }
            // Writes the value to every element except the original, so selecting a group never
            // marks its original for deletion.
            set
            {
                foreach (var item in Elements)
                {
                    if (item != Original) item.IsSelected = value;
                }
            }
        }
    }
}
