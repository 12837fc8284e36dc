using System;
using System.Threading;
using Core;
using Core.Log;
using Core.LJElements;

namespace LJWatcher
{
	/// <summary>
	/// Loads every post on its own background thread and collects the loaded posts by index.
	/// </summary>
	class ContentUpdater
	{
		readonly UpdateThreadParams _params;
		readonly ILog _log;

		UpdateThreadParams.PostPosition[] _result;
		ManualResetEvent[] _resetEvents;
		bool _success;

		// Результат
		public UpdateThreadParams.PostPosition[] Result
		{
			// Null before StartUpdate and empty when there are no posts. A slot stays null if its
			// load failed or was cancelled.
			get
			{
				return _result;
			}
		}

		// Успешно ли обновлены счетчики новых комментариев
		public bool Success
		{
			get
			{
				return _success;
			}
		}

		// Конструктор
		public ContentUpdater(UpdateThreadParams param)
		{
			_params = param;
			_log = _params.log;
		}

		/// <summary>
		/// Runs on a worker thread. A caught failure is logged and clears the shared success flag.
		/// </summary>
		void DoSingleUpdate(object data)
		{
			UpdateParam prm = (UpdateParam) data;
			int index = prm.Index;
			try
			{
				PostLoader loader = new PostLoader(_params[index].post.Url, _log, _params.Cookies);

				// Синхронизированный доступ к массиву
				lock(_result)
					_result[index] = new UpdateThreadParams.PostPosition(loader.LoadedPost, _params[index].index);
			}
			catch(System.Net.WebException e)
			{
				_log.WriteLine(e.Message);
				_success = false;
			}
			catch(System.FormatException)
			{
				_log.WriteLine("Ошибка формата страницы " + _params[index].post.Url);
				_success = false;
			}
			catch(System.IO.IOException)
			{
				_log.WriteLine("Ошибка загрузки страницы " + _params[index].post.Url);
				_success = false;
			}
			// Signalled even after a caught failure, so the wait in StartUpdate can finish.
			_resetEvents[index].Set();
		}

		// Обновляем информацию о постах
		public void StartUpdate()
		{
			// Сбрасываем состояние
			_success = true;
			// Создаем массив результатов
			_result = new UpdateThreadParams.PostPosition[_params.Count];
			// если постов нет, то все закончено и можно вернуться
			if(_params.Count == 0)
				return;
			// Создаем потоки обновления
			Thread[] threads = new Thread[_params.Count];
			// События завершения выполнения потоков
			_resetEvents = new ManualResetEvent[_params.Count];
			// для каждого элемента списка
			for(int i = 0; i < _params.Count; i++)
			{
				_resetEvents[i] = new ManualResetEvent(false);
				// спавним тред
				threads[i] = new Thread(DoSingleUpdate);
				threads[i].IsBackground = true;
				// в который закидываем данные
				threads[i].Start(new UpdateParam(i));
			}
			// Waits in 500 ms slices so cancellation is checked about twice a second.
			while(!WaitAll(500))
			{
				// если в основном окне нажали на кнопку, то мы должны прекратить загрузки
				// иначе это будет жрать ресурсы еще долго
				if(_params.BackWorker.CancellationPending)
				{
					// рубим потоки
					for(int i = 0; i < _params.Count; i++)
					{
						threads[i].Abort();
						// и взводим сигнал, чтобы разлочить ожидание
						_resetEvents[i].Set();
					}
					// Cancelling does not clear Success, so unfinished slots can come back
					// alongside a true flag.
					break;
				}
			}
			foreach(ManualResetEvent resetEvent in _resetEvents)
				resetEvent.Close();
		}

		// WaitHandle.WaitAll takes no more than 64 handles, so the events are waited on one by one
		bool WaitAll(int timeout)
		{
			foreach(ManualResetEvent resetEvent in _resetEvents)
				if(!resetEvent.WaitOne(timeout, true))
					return false;
			return true;
		}

		/// <summary>
		/// Boxes the index for the thread start argument.
		/// </summary>
		class UpdateParam
		{
			public readonly int Index;

			public UpdateParam(int index)
			{
				Index = index;
			}
		}
	}
}
