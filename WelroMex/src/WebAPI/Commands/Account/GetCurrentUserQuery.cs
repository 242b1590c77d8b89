/*
 * Request for the signed-in user's details, answered as a UserModel.
 */
using WelroMex.WebAPI.Models.Account;
using MediatR;

namespace WelroMex.WebAPI.Commands.Account {
  public class GetCurrentUserQuery : IRequest<UserModel> { }
}
