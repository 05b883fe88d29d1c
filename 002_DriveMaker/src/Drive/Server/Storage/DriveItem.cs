/*
 * Wraps one listing entry as a hierarchy item. The path given at construction answers Path and,
 * through the session's GetFileName, Name. The entry supplies the directory flag and a single
 * timestamp that serves as both the creation and the modification date.
 */
using DriveMaker;
using System;


namespace Drive.Server.Storage
{
	public class DriveItem : Drive.Server.Hierarchy.ItemBase
	{
		private readonly DriveFolder parent;
		protected DriveSession settings;
		protected String path;
		protected DriveMaker.FileEntry entry;
		protected DriveItem(DriveFolder parent, DriveSession settings, String path, DriveMaker.FileEntry entry)
			: base(parent, path)
		{
			this.parent = parent;
			this.settings = settings;
			this.entry = entry;
			this.path = path;
		}
		/// <summary>Retrieves the path to the item.</summary>
		public override string Path
		{
			get
			{
				return this.path;
			}
		}
		/// <summary>Gets the display name for this item; renaming is not supported.</summary>
		public String Name
		{
			get
			{
				// GetFileName returns the text after the last slash, so a path ending in "/"
				// yields an empty name.
				return this.settings.GetFileName(path);
			}
			set
			{
				throw new InvalidOperationException("Unable to rename item");
			}
		}
		public Boolean IsCollection
		{
			get
			{
				return this.entry.FileType == DriveMaker.FileEntry.EntryKind.Directory;
			}
		}
		public override DateTime CreationDate
		{
			get
			{
				return entry.FileDateTime;
			}
		}
		public override DateTime ModificationDate
		{
			get
			{
				return entry.FileDateTime;
			}
		}
		public int Hidden
		{
			get
			{
				return 0;
			}
		}
	}

}
