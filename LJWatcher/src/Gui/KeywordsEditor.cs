using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Core;
using Core.LJElements;

namespace LJWatcher.Gui
{
	/// <summary>
	/// Ключевые слова через запятую; выбранное из списка слово дописывается в конец.
	/// </summary>
	public class KeywordsEditor : UserControl
	{
		TextBox keywordsText;
		ComboBox allKeywords;

		public KeywordsEditor()
		{
			keywordsText = new TextBox();
			keywordsText.Dock = DockStyle.Fill;
			allKeywords = new ComboBox();
			allKeywords.Dock = DockStyle.Right;
			allKeywords.Width = 90;
			allKeywords.DropDownStyle = ComboBoxStyle.DropDownList;
			allKeywords.SelectionChangeCommitted += allKeywords_SelectionChangeCommitted;
			Controls.Add(keywordsText);
			Controls.Add(allKeywords);
		}

		public List<string> Keywords
		{
			get
			{
				return KeywordsManager.FromString(keywordsText.Text);
			}
			set
			{
				keywordsText.Text = KeywordsManager.ToString(value);
			}
		}

		public void FillKeywords(Document doc)
		{
			allKeywords.Items.Clear();
			foreach (string keyword in KeywordsManager.GetAllKeywords(doc))
				if (keyword.Length > 0)
					allKeywords.Items.Add(keyword);
		}

		void allKeywords_SelectionChangeCommitted(object sender, EventArgs e)
		{
			List<string> keywords = Keywords;
			string keyword = (string)allKeywords.SelectedItem;
			if (keywordsText.Text.Trim().Length == 0)
				keywords.Clear();
			if (keywords.IndexOf(keyword) == -1)
				keywords.Add(keyword);
			Keywords = keywords;
		}
	}
}
