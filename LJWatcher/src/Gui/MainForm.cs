using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Core;
using Core.Log;
using Core.LJElements;

namespace LJWatcher.Gui
{
	/// <summary>
	/// Список постов, просмотр выбранного поста, добавление, обновление и журнал.
	/// </summary>
	public class MainForm : Form, ILog
	{
		TextBox urlText;
		Button addButton;
		Button updateButton;
		Button stopButton;
		LJListBox listBox;
		WebBrowser webBrowser;
		TextBox logText;
		BackgroundWorker backWorker;

		readonly Document _doc;

		static string ProgramDir
		{
			get
			{
				return AppDomain.CurrentDomain.BaseDirectory;
			}
		}

		static string DocumentFileName
		{
			get
			{
				return Path.Combine(ProgramDir, "posts.dat");
			}
		}

		public MainForm()
		{
			InitializeComponent();
			_doc = Document.Load(DocumentFileName);
			_doc.SelectionChange += _doc_SelectionChange;
			listBox.Doc = _doc;
			ShowSelectedPost();
		}

		void InitializeComponent()
		{
			Panel topPanel = new Panel();
			Label urlLabel = new Label();
			SplitContainer split = new SplitContainer();
			urlText = new TextBox();
			addButton = new Button();
			updateButton = new Button();
			stopButton = new Button();
			listBox = new LJListBox();
			webBrowser = new WebBrowser();
			logText = new TextBox();
			backWorker = new BackgroundWorker();

			urlLabel.AutoSize = true;
			urlLabel.Location = new System.Drawing.Point(8, 9);
			urlLabel.Text = "Адрес записи";
			urlText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			urlText.Location = new System.Drawing.Point(95, 6);
			urlText.Size = new System.Drawing.Size(435, 20);
			addButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			addButton.Location = new System.Drawing.Point(536, 4);
			addButton.Size = new System.Drawing.Size(80, 23);
			addButton.Text = "Добавить";
			addButton.Click += addButton_Click;
			updateButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			updateButton.Location = new System.Drawing.Point(622, 4);
			updateButton.Size = new System.Drawing.Size(80, 23);
			updateButton.Text = "Обновить";
			updateButton.Click += updateButton_Click;
			stopButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			stopButton.Enabled = false;
			stopButton.Location = new System.Drawing.Point(708, 4);
			stopButton.Size = new System.Drawing.Size(80, 23);
			stopButton.Text = "Остановить";
			stopButton.Click += stopButton_Click;
			topPanel.Dock = DockStyle.Top;
			topPanel.Size = new System.Drawing.Size(800, 32);
			topPanel.Controls.AddRange(new Control[] { urlLabel, urlText, addButton, updateButton, stopButton });

			listBox.Dock = DockStyle.Fill;
			webBrowser.Dock = DockStyle.Fill;
			split.Dock = DockStyle.Fill;
			split.Size = new System.Drawing.Size(800, 438);
			split.SplitterDistance = 250;
			split.Panel1.Controls.Add(listBox);
			split.Panel2.Controls.Add(webBrowser);

			logText.Dock = DockStyle.Bottom;
			logText.Size = new System.Drawing.Size(800, 90);
			logText.Multiline = true;
			logText.ReadOnly = true;
			logText.ScrollBars = ScrollBars.Vertical;

			backWorker.WorkerSupportsCancellation = true;
			backWorker.DoWork += backWorker_DoWork;
			backWorker.RunWorkerCompleted += backWorker_RunWorkerCompleted;

			ClientSize = new System.Drawing.Size(800, 560);
			Controls.Add(split);
			Controls.Add(logText);
			Controls.Add(topPanel);
			AcceptButton = addButton;
			Text = "LJWatcher";
			FormClosing += MainForm_FormClosing;
		}

		void _doc_SelectionChange(object sender, EventArgs e)
		{
			ShowSelectedPost();
		}

		// Показанный пост считается прочитанным
		void ShowSelectedPost()
		{
			if (_doc.SelectedIndex == -1)
			{
				webBrowser.DocumentText = "";
				return;
			}
			HtmlTemplate template = new HtmlTemplate(Path.Combine(ProgramDir, "template"));
			webBrowser.DocumentText = template.MakeHtml(_doc[_doc.SelectedIndex], webBrowser.Height);
			_doc.MarkRead(_doc.SelectedIndex);
		}

		CookieCollection GetCookies()
		{
			Config config = Config.Instance;
			if (config.Login.Length != 0)
			{
				try
				{
					return new LJFlatServer().GetBaseCookie(config.Login, config.Password);
				}
				catch (WebException e)
				{
					WriteLine(e.Message);
				}
				catch (FormatException)
				{
					WriteLine("Ошибка входа в LiveJournal");
				}
			}
			return new CookieCollection();
		}

		void addButton_Click(object sender, EventArgs e)
		{
			string url = urlText.Text.Trim();
			if (url.Length == 0)
				return;
			try
			{
				PostLoader loader = new PostLoader(url, this, GetCookies());
				_doc.AddPost(loader.LoadedPost);
				urlText.Text = "";
			}
			catch (WebException ex)
			{
				WriteLine(ex.Message);
			}
			catch (FormatException)
			{
				WriteLine("Ошибка формата страницы " + url);
			}
			catch (IOException)
			{
				WriteLine("Ошибка загрузки страницы " + url);
			}
		}

		void updateButton_Click(object sender, EventArgs e)
		{
			UpdateThreadParams prm = new UpdateThreadParams();
			for (int i = 0; i < _doc.Count; i++)
				if (!_doc[i].Disabled)
					prm.Add(_doc[i], i);
			prm.log = this;
			prm.BackWorker = backWorker;
			listBox.EnabledCriticActions(false);
			updateButton.Enabled = false;
			stopButton.Enabled = true;
			backWorker.RunWorkerAsync(prm);
		}

		void stopButton_Click(object sender, EventArgs e)
		{
			backWorker.CancelAsync();
		}

		void backWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			UpdateThreadParams prm = (UpdateThreadParams)e.Argument;
			prm.Cookies = GetCookies();
			ContentUpdater updater = new ContentUpdater(prm);
			updater.StartUpdate();
			e.Result = updater;
		}

		void backWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			ContentUpdater updater = (ContentUpdater)e.Result;
			foreach (UpdateThreadParams.PostPosition position in updater.Result)
				if (position != null)
					_doc.UpdatePost(position.index, position.post);
			if (!updater.Success)
				WriteLine("Не все посты обновлены");
			listBox.EnabledCriticActions(true);
			updateButton.Enabled = true;
			stopButton.Enabled = false;
		}

		void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			Config.Instance.Save();
			_doc.Save(DocumentFileName);
		}

		#region ILog Members

		// Пишут и потоки обновления, поэтому текст добавляется в потоке окна
		public void Write(string text)
		{
			if (logText.InvokeRequired)
				logText.BeginInvoke(new Action<string>(Write), text);
			else
				logText.AppendText(text);
		}

		public void WriteLine(string text)
		{
			Write(text + Environment.NewLine);
		}

		public void Clear()
		{
			if (logText.InvokeRequired)
				logText.BeginInvoke(new Action(Clear));
			else
				logText.Clear();
		}

		#endregion
	}
}
