/*
 * Empty MediatR request; its handler returns the home page menu items.
 */
using System.Collections.Generic;
using WelroMex.MVC.Partial.Models;
using MediatR;

namespace WelroMex.MVC.Home.Requests
{
    public class HomePageRequest : IRequest<IEnumerable<MenuItemModel>>
    {
    }
}
