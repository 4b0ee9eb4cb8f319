/*
 * Immutable record of a finished job, built by one of two constructors: one for money, mess and
 * penalty results, the other for task and missing-part counts. Fields the chosen constructor
 * doesn't set keep their default of zero or null.
 */
using Dalmelix.Jobs;
using Dalmelix.UI;
using Newtonsoft.Json;

namespace Dalmelix
{
	public class JobResult
	{
		/// <summary>
		/// Job and the Salary derived from it are left out of JSON; Salary reads through Job, so it
		/// needs a non-null job.
		/// </summary>
		[JsonIgnore] public readonly Job Job;
		[JsonIgnore] public SalaryData Salary => Job.Salary;
		public readonly CompleteGrade Grade;

		public readonly float Mess;
		public readonly float NormalizedMess;

		public readonly int CompletedTasks;
		public readonly int OptionalPartsMissing;
		public readonly int RequiredPartsMissing;

		public readonly int TotalMoney;
		public readonly int TotalMessBonus;
		public readonly int EarnedMoney;
		public readonly int EarnedMessBonus;
		public readonly int DrugsBonus;
		public readonly PenaltyData Penalty;

		public JobResult(Job job, CompleteGrade grade, float mess, float normalizedMess, PenaltyData penalty,
			int totalMoney, int earnedMoney, int totalMessBonus, int earnedMessBonus, int drugsBonus)
		{
			Job = job;
			Mess = mess;
			NormalizedMess = normalizedMess;
			Grade = grade;
			Penalty = penalty;
			TotalMoney = totalMoney;
			TotalMessBonus = totalMessBonus;
			EarnedMoney = earnedMoney;
			EarnedMessBonus = earnedMessBonus;
			DrugsBonus = drugsBonus;
		}

		public JobResult(Job job, CompleteGrade grade, int completedTasks, int requiredPartsMissing,
			int optionalPartsMissing)
		{
			Job = job;
			Grade = grade;
			CompletedTasks = completedTasks;
			RequiredPartsMissing = requiredPartsMissing;
			OptionalPartsMissing = optionalPartsMissing;
		}
	}
}
