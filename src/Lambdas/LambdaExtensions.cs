namespace TelteRo.Lambdas
{
	using System;
	using System.Linq.Expressions;
	using System.Reflection;

	public static class LambdaExtensions
	{
		/// <summary>
		/// x =&gt; x.Prop gives the MemberInfo of Prop; a value-type member comes wrapped in a
		/// Convert, which is unwrapped.
		/// </summary>
		public static MemberInfo ExtractTypeMemberInfo(this LambdaExpression lambda)
		{
			Expression body = lambda.Body;
			if (body.NodeType == ExpressionType.Convert)
			{
				body = ((UnaryExpression)body).Operand;
			}

			var member = body as MemberExpression;
			if (member == null)
			{
				throw new ArgumentException("The lambda does not name a member.", nameof(lambda));
			}

			return member.Member;
		}
	}
}
