using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 직렬식 Job 처리기
/// 순서 보장을 위한 코드
/// 
/// <para>사용 방법 : </para>
/// <para>CreateJobManager()는 앱에서 최초에 한 번만 실행해서 Job 처리기를 생성, AddJob([job])을 통해 실행하고자 하는 Job을 등록한다.</para>
/// <para>IsJobClear로 처리 상황을 확인할 수 있다 : true - 처리중인 Job 없음, false - 처리중인 Job 존재</para>
/// <para>AddJob(job)에 Action 타입(반환형이 void인 함수 또는 코드블록)을 인수로 넣어줄 경우
/// 등록된 순서대로 실행되는 것을 보장한다.</para>
/// <para>AddJob(job)에 FCoroutine 타입(IEnumerator를 반환하는 코드블록)을 인수로 넣어줄 경우
/// 등록된 순서대로 코루틴이 시작되는 것을 보장한다.</para>
/// </summary>

public class SerialJobManager : MonoBehaviour {

	static GameObject go;
	static SerialJobManager instance;
	/// <summary>
	/// Holds the ids of queued jobs in the order they were added; the job whose id is at the front
	/// is the one allowed to run.
	/// </summary>
	static List<int> jobList = new List<int>();
	static int index = 0;
	static int totalJob = 0;
	static int endedJob = 0;
	bool logging = false;

	static public bool IsJobClear()
	{
		return jobList.Count == 0;
	}

	static public int EndedJobCount()
	{
		return endedJob;
	}

	static public float totalJobCount()
	{
		// Share of a 0.9 progress range per job; with no jobs added, totalJob is 0, so this
		// divides by zero and yields infinity.
		return 0.9f / totalJob;
	}

	/// <summary>
	/// index is not reset here, so new ids keep growing and never repeat earlier ones.
	/// </summary>
	static public void ClearAllJob()
	{
		totalJob = 0;
		endedJob = 0;
		jobList.Clear();
	}

	static public void CreateJobManager()
	{
		go = new GameObject("SerialJobManager");
		go.AddComponent<SerialJobManager>();
	}

	void Awake()
	{
		instance = this;
	}

	static public void AddJob(Action job)
	{
		// CreateJobManager must have run first, because Awake sets the instance that these calls
		// use.
		instance.AddJobToList(job);
	}

	static public void AddJob(Action<string> job ,string praram)
	{
		instance.AddJobToList(job, praram);
	}

	static public void AddJob(FCoroutine job)
	{
		instance.AddJobToList(job);
	}

	private void AddJobToList(Action job)
	{
		jobList.Add(index);
		
		StartCoroutine(ProcessJob(index, job));
		
		index++;
		totalJob++;
	}

		private void AddJobToList(Action<string> job , string praram)
	{
		jobList.Add(index);
		
		StartCoroutine(ProcessJob(index, job , praram));
		
		index++;
		totalJob++;
	}



	private void AddJobToList(FCoroutine job)
	{
		jobList.Add(index);
		
		StartCoroutine(ProcessJob(index, job));
		
		index++;
		totalJob++;
	}

	public delegate void FVoidJob();
	public delegate IEnumerator FCoroutine();

	IEnumerator ProcessJob(int idx, Action job)
	{
		// Waiting one frame means a job never runs inside the AddJob call that queued it.
		yield return null;

		// Each job waits until its id reaches the front, which keeps jobs in the order they were
		// added.
		yield return new WaitUntil(() => jobList[0] == idx);

		// If the job throws, its id is never removed, and every job queued after it waits forever.
		job();

		jobList.RemoveAt(0);
		
		endedJob++;
	}

	IEnumerator ProcessJob(int idx , Action<string> job , string param)
	{
		yield return null;

		yield return new WaitUntil(() => jobList[0] == idx);

		job(param);

		jobList.RemoveAt(0);
		
		endedJob++;
	}


	IEnumerator ProcessJob(int idx, FCoroutine job)
	{
		yield return null;

		yield return new WaitUntil(() => jobList[0] == idx);

		// For a coroutine job, the next job starts only after this coroutine has finished.
		yield return job();

		jobList.RemoveAt(0);
		
		endedJob++;
	}
}
