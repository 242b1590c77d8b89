/*
 * Registers AutoMapper maps in both directions between the stored SMTP rules, conditions and
 * actions and their API models, so rules can be read out and written back.
 */
using System;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.SMTP;
using PriraTor.WebApps.SMTP.Rules.Actions;
using PriraTor.WebApps.SMTP.Rules.Conditions;
using WelroMex.API.Administration.SMTP.Models;
using WelroMex.API.Administration.SMTP.Models.Actions;

namespace WelroMex.API.Administration.SMTP.Requests
{
	/// <summary>
	/// Both directions between the stored rules (SmtpRule) and the API's rules; enums map by name and
	/// each action kind to its counterpart.
	/// </summary>
	public class SmtpRulesProfile : Profile
	{
		public SmtpRulesProfile()
		{
			CreateMap<SmtpRule, Rule>();
			// The API rule's string id is parsed into a Guid; an id that is not a Guid makes the
			// mapping throw.
			CreateMap<Rule, SmtpRule>()
				.ForMember(rule => rule.Id, options => options.MapFrom(rule => Guid.Parse(rule.Id)));

			CreateMap<ConditionDefinition, Condition>().ReverseMap();

			// Include makes a map of the base type choose the derived map by runtime type, so a
			// RelayActionDefinition held as an ActionDefinition comes out as a RelayAction.
			CreateMap<ActionDefinition, Models.Action>()
				.Include<RelayActionDefinition, RelayAction>()
				.Include<DeleteActionDefinition, DeleteAction>()
				.Include<IndexingActionDefinition, IndexingAction>();
			CreateMap<Models.Action, ActionDefinition>()
				.Include<RelayAction, RelayActionDefinition>()
				.Include<DeleteAction, DeleteActionDefinition>()
				.Include<IndexingAction, IndexingActionDefinition>();
			CreateMap<RelayActionDefinition, RelayAction>().ReverseMap();
			CreateMap<DeleteActionDefinition, DeleteAction>().ReverseMap();
			CreateMap<IndexingActionDefinition, IndexingAction>().ReverseMap();
		}
	}
}
