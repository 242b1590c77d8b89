/*
 * One rule test: a property, a constraint on it, and a string Value.
 */
namespace WelroMex.API.Administration.SMTP.Models
{
	public class Condition
	{
		public SmtpConditionProperty Property { get; set; }
		public SmtpConditionConstraint Constraint { get; set; }
		public string Value { get; set; }
	}
}
