using System;
using UnityEngine;
using BestHTTP;
using UniRx;

public class RxHttp : MonoBehaviour {

	public string url;
	Subject<string> requestSubject;
	/// <summary>
	/// Emits the text of a successful response, or errors with the request state plus status and
	/// message when a response exists.
	/// </summary>
	public IObservable<string> OnRequestCompleted
	{
		get { return requestSubject; }
	}

	public RxHttp()
	{
		requestSubject = new Subject<string>();
	}

	void Start ()
	{
		// Sent once, on Start, with whatever url is set by then.
		HTTPManager.SendRequest(url, (req, resp) =>
			{
				switch (req.State)
				{
				// The request finished without any problem.
				case HTTPRequestStates.Initial:
				case HTTPRequestStates.Queued:
				case HTTPRequestStates.Processing:
				case HTTPRequestStates.Finished:
					// An error status such as 404 is reported as an error, with the state, status and message.
					if (resp != null && resp.IsSuccess)
					{
						requestSubject.OnNext (resp.DataAsText);
						break;
					}
					goto default;

					// The request finished with an unexpected error. The request's Exception property may contain more info about the error.
				default:
					requestSubject.OnError (
						new System.Exception ( req.State.ToString ()+
							(resp == null ? string.Empty : " : " + resp.StatusCode + resp.Message ) ) );
					break;
				}
			});
	}
}
