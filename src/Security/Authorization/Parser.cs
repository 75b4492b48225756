/*
 * Recursive-descent parser that turns a rule string into nested BooleanExpression closures: Parse
 * tokenizes, ParseOr calls ParseAnd, which calls ParseNot, and ParseNot recurses into ParseOr for
 * parentheses. The three fields hold the state of one Parse call, so one instance must not parse
 * two rules at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Encore.Security.Authorization
{
	/// <summary>
	/// Parses authorization rules: role names joined by AND, OR, NOT and parentheses.
	/// NOT binds tightest, then AND, then OR.
	/// </summary>
	public class Parser
	{
		private string _rule;
		private List<string> _tokens;
		private int _position;

		/// <summary>
		/// Parses the rule; a rule that does not parse throws a FormatException.
		/// </summary>
		public BooleanExpression Parse(string rule)
		{
			_rule = rule;
			// The capture group keeps each parenthesis as its own token and empty pieces are
			// dropped, so "(A OR B)" gives (, A, OR, B, ).
			_tokens = Regex.Split(rule, @"\s+|([()])").Where(token => token.Length > 0).ToList();
			_position = 0;
			BooleanExpression expression = ParseOr();
			// Leftover tokens, such as the B in "A B", mean the rule did not parse in full.
			if (_position < _tokens.Count)
				throw Error();
			return expression;
		}

		private BooleanExpression ParseOr()
		{
			BooleanExpression left = ParseAnd();
			while (Accept("OR"))
			{
				// Fresh locals make each closure capture this step's operands rather than the
				// reassigned left.
				BooleanExpression first = left, second = ParseAnd();
				left = new BooleanExpression(principal => first.Evaluate(principal) || second.Evaluate(principal));
			}
			return left;
		}

		private BooleanExpression ParseAnd()
		{
			BooleanExpression left = ParseNot();
			while (Accept("AND"))
			{
				BooleanExpression first = left, second = ParseNot();
				left = new BooleanExpression(principal => first.Evaluate(principal) && second.Evaluate(principal));
			}
			return left;
		}

		private BooleanExpression ParseNot()
		{
			if (Accept("NOT"))
			{
				BooleanExpression operand = ParseNot();
				return new BooleanExpression(principal => !operand.Evaluate(principal));
			}
			if (Accept("("))
			{
				BooleanExpression inner = ParseOr();
				if (!Accept(")"))
					throw Error();
				return inner;
			}
			// Any other token is taken as a role name, so an empty rule or "A AND" throws here.
			if (_position >= _tokens.Count || _tokens[_position] == ")" || _tokens[_position] == "AND" || _tokens[_position] == "OR")
				throw Error();
			string role = _tokens[_position++];
			return new BooleanExpression(principal => principal != null && principal.IsInRole(role));
		}

		private bool Accept(string token)
		{
			if (_position < _tokens.Count && _tokens[_position] == token)
			{
				_position++;
				return true;
			}
			return false;
		}

		private FormatException Error()
		{
			return new FormatException("The authorization rule '" + _rule + "' does not parse.");
		}
	}
}
