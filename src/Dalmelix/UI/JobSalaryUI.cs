/*
 * Feeds the job's Salary to the base SalaryUI's Setup.
 */
using Dalmelix.Jobs;
using UnityEngine;

namespace Dalmelix.UI
{
	public class JobSalaryUI : SalaryUI
	{
		public void Setup(Job job)
		{
			Setup(job.Salary);
		}
	}
}
