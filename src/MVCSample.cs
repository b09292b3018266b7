/*
 * Runs an ASP.NET MVC site with a guest RSVP form and an employee registration flow that stores
 * records through an Entity Framework ObjectContext. Application_Start registers a global error
 * filter and a default route to Register/Verify. It also installs a Unity container that supplies
 * each RegisterController with an IEmployee. RegisterController loads the registration list
 * through that service and keeps it in TempData under "EmployeeRegistration", where other actions
 * can Peek at it. Its Create post checks a captcha before saving through its own EmployeeEntities1
 * context. Both controllers that own a context dispose it in Dispose(bool).
 */
namespace MVCSample.Controllers {
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Web.Mvc;
	using MVCSample.Models;

	public class HomeController : Controller {
		public ViewResult Index() {
			// Peek reads the TempData entry without marking it for removal, so the registration
			// list stored by Verify is still there on the next request; the returned value is
			// discarded.
			TempData.Peek("EmployeeRegistration");
			int hour = DateTime.Now.Hour;
			// Any hour from 0 to 11 gives "Good morning", and every later hour gives "Good
			// afternoon": 11 gives morning, while 12 and 23 give afternoon.
			ViewBag.Greeting = hour < 12 ? "Good morning" : "Good afternoon";
			return View();
		}
	[HttpGet]
		public ActionResult RsvpForm() {
			// Builds a single ParentModel holding three sample guest responses and three matching
			// guest checks, then hands it to the view.
			ParentModel parentModel=new ParentModel();
			List<GuestResponse> listResponse = new List<GuestResponse>();
			listResponse.Add(new GuestResponse{Name="Alex Morgan",Email="alex@mail.example",WillAttend=true});
			listResponse.Add(new GuestResponse{Name="Jamie Fowler",Email="jamie@mail.example",WillAttend=true});
			listResponse.Add(new GuestResponse{Name="Robin Hale",Email="robin@mail.example",WillAttend=true});
			
			parentModel.GuestResponse=listResponse;
			
			List<GuestCheck> guestCheck = new List<GuestCheck>();
			guestCheck.Add(new GuestCheck{GuestName="Alex Morgan",GuestPhone="5550100001"});
			guestCheck.Add(new GuestCheck{GuestName="Jamie Fowler",GuestPhone="5550100002"});
			guestCheck.Add(new GuestCheck{GuestName="Robin Hale",GuestPhone="5550100003"});

			parentModel.GuestCheck=guestCheck;

			List<ParentModel> parentModels= new List<ParentModel>();	
			parentModels.Add(parentModel);
			// The view receives an IEnumerable<ParentModel> with exactly one element, not the
			// ParentModel itself.
			return View(parentModels.AsEnumerable());	
		}
	[HttpPost]
		public ViewResult RsvpForm(GuestResponse guestResponse) {
			try {
				// ModelState can be invalid even without validation attributes, for example when a
				// posted WillAttend value can't bind to bool?. In that case the form is
				// redisplayed with its binding errors.
				if (ModelState.IsValid) {
					return View("Thanks", guestResponse);
				}
			}
			catch {

				return View();
			}
			return View();
		}

	}
	class List
	{
		public List()
		{
		}
	}
}
namespace MVCSample.Controllers {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web.Mvc;
	using MVCSample.Models;
	using MVCSample.Services;
	using Newtonsoft.Json;
	using System.Net;
	using System.Web.Configuration;
	
	public class RegisterController : Controller {
		private MVCSample.Services.IEmployee ObjEmp;
		private EmployeeEntities1 dbContext = new EmployeeEntities1();

		/// <summary>
		/// Unity supplies this argument through the resolver installed in Application_Start, which
		/// maps IEmployee to Employee.
		/// </summary>
		public RegisterController(MVCSample.Services.IEmployee employee) {
			ObjEmp = employee;
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// The context is created with the controller, so it is released when MVC disposes
				// the controller after the request.
				dbContext.Dispose();
			}
			base.Dispose(disposing);
		}

		public ActionResult Html(string file) {
			return Content("We have sucessfully called this Html Method");
		}
		/// <summary>
		/// When custom errors are enabled, an InvalidOperationException thrown here renders the
		/// "Error" view instead of the default error page.
		/// </summary>
		[HandleError(ExceptionType = typeof(InvalidOperationException), View = "Error")]
		
		public ActionResult Verify() {
			// In either branch the list is reloaded from the service and marked with Keep. This
			// makes it outlive the current request, so Index, Details and Create can Peek at it
			// later.
			if(TempData["EmployeeRegistration"]!=null)
			{
				TempData["EmployeeRegistration"]=ObjEmp.GetEmpRegistrationsDetails();
			TempData.Keep("EmployeeRegistration");
			}
			else
			{
					TempData["EmployeeRegistration"]=ObjEmp.GetEmpRegistrationsDetails();
			TempData.Keep("EmployeeRegistration");			
			}			

			// The view's model is the same IEnumerable<EmpRegistration> that was just stored in
			// TempData.
			return View("Verify", TempData["EmployeeRegistration"]);
		}
		public ViewResult Details(int id) {
    TempData.Peek("EmployeeRegistration");
			return View();
		}
		public ActionResult Create() {
    TempData.Peek("EmployeeRegistration");			
			return View();
		}

		[HttpPost]
		public ActionResult Create(EmpRegistration modelEmpRegistration) {
			// The captcha check runs before the try, so any exception it throws is not turned into
			// a model error by the catch below.
			bool isValidSubmitCaptcha = ValidateCaptcha(Request["g-recaptcha-response"]);
			try {
				if (isValidSubmitCaptcha) {
					if (ModelState.IsValid) {
						dbContext.AddToEmpRegistrations(modelEmpRegistration);
						dbContext.SaveChanges();
						// After a successful save, the request redirects to the GET Create action,
						// so the browser shows an empty form and a refresh does not repost.
						return RedirectToAction("Create");
					}
					return View(modelEmpRegistration);
				}
				else {
					return Content("You have put wrong Captcha,Please ensure the authenticity !!!");
				}
			}
			catch (Exception ex) {
				// GetBaseException unwraps to the innermost exception, so a database error wrapped
				// by Entity Framework shows its own message. The empty key makes it a form-level
				// error in the validation summary.
				ModelState.AddModelError("", ex.GetBaseException().Message);
				return View(modelEmpRegistration);
			}
		}

		public static bool ValidateCaptcha(string response) {
			// The secret and the verify endpoint both come from appSettings. The posted token is
			// sent as a GET query string, and the JSON reply decides the result.
			string secret = WebConfigurationManager.AppSettings["recaptchaPrivateKey"];
			using (var client = new WebClient()) {
				var reply = client.DownloadString(string.Format(WebConfigurationManager.AppSettings["recaptchaVerifyUrl"] + "?secret={0}&response={1}", secret, response));
				var captchaResponse = JsonConvert.DeserializeObject<CaptchaResponse>(reply);
				// A reply without a "success" field deserializes to false, so the check fails.
				return captchaResponse.Success;
			}
		}
		public ActionResult Edit(int id) {
			return View();
		}
	
		[HttpPost]
		public ActionResult Edit(int id, FormCollection collection) {
			try {
				// The id and posted form are not used; the action always redirects to the
				// registration list.
				return RedirectToAction("Verify", "Register");
			}
			catch {
				return View();
			}
		}

		public ActionResult Delete(int id) {
			return View();
		}
	
		[HttpPost]
		public ActionResult Delete(int id, FormCollection collection) {
			try {
				return RedirectToAction("Verify", "Register");
			}
			catch {
				return View();
			}
		}
	}
}
namespace MVCSample {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web;
	using System.Web.Mvc;
	using System.Web.Routing;
	using Unity;

	public class MvcApplication : System.Web.HttpApplication {
		public static void RegisterGlobalFilters(GlobalFilterCollection filters) {
			filters.Add(new HandleErrorAttribute{Order=1});
		}

		public static void RegisterRoutes(RouteCollection routes) {
			// Requests for .axd handler resources bypass routing.
			routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
			 // Left false, requests whose URL matches a physical file are served directly rather
			 // than run through the routes below.
			 routes.RouteExistingFiles = false;
			// A bare "/" maps to Register/Verify. The namespaces list makes MVC look in
			// MVCSample.Controllers first when a controller name exists in more than one
			// namespace.
			routes.MapRoute(
				name: "DefaultRegister",
				url:"{controller}/{action}/{id}",
				defaults: new { controller = "Register",action="Verify", id = UrlParameter.Optional },
				namespaces: new[] { "MVCSample.Controllers" }
				);

		}

		protected void Application_Start() {
			AreaRegistration.RegisterAllAreas();
			RegisterGlobalFilters(GlobalFilters.Filters);
			RegisterRoutes(RouteTable.Routes);
			// dependency resolver inj
			var container = new Unity.UnityContainer();
			// RegisterController has no parameterless constructor, so it must be built through
			// this container. Unregistered controllers such as HomeController fall back to MVC's
			// default activator.
			container.RegisterType<Controllers.RegisterController>();
			// With Unity's default lifetime, each resolve creates a new Employee, so every
			// RegisterController gets its own service and its own context.
			container.RegisterType<MVCSample.Services.IEmployee,MVCSample.Services.Employee>();
// The resolver is set last, after routes and filters, and before any request asks for a
// controller.
System.Web.Mvc.DependencyResolver.SetResolver(new UnityDependencyResolver(container));
		
		}
	}
}
namespace MVCSample.Models {
	using System;
	using Newtonsoft.Json;
	using System.Collections.Generic;
	

		public class CaptchaResponse {
			/// <summary>
			/// Maps the verify service's JSON "success" and "error-codes" fields onto these
			/// properties.
			/// </summary>
			[JsonProperty("success")]
			public bool Success {
				get; set;
			}

			[JsonProperty("error-codes")]
			public List<string> ErrorMessage { get; set; }
		}
}
namespace MVCSample.Models {
	using System;
	using System.Data.Objects;
	using System.Data.EntityClient;
	
	public class EmployeeEntities1 : ObjectContext {
		/// <summary>
		/// Reads the connection string named EmployeeEntities1 from configuration and uses
		/// EmployeeEntities1 as the default container name.
		/// </summary>
		public EmployeeEntities1() : base("name=EmployeeEntities1", "EmployeeEntities1") {
			ContextOptions.LazyLoadingEnabled = true;
		}
		public EmployeeEntities1(string connectionString) : base(connectionString, "EmployeeEntities1") {
			ContextOptions.LazyLoadingEnabled = true;
		}
		public EmployeeEntities1(EntityConnection connection) : base(connection, "EmployeeEntities1") {
			ContextOptions.LazyLoadingEnabled = true;
		}
		
		private ObjectSet<EmpRegistration> _EmpRegistrations;
		public ObjectSet<EmpRegistration> EmpRegistrations {
			get {
				// The object set is created on first access and cached for the life of the
				// context.
				if ((_EmpRegistrations == null)) {
					_EmpRegistrations = CreateObjectSet<EmpRegistration>("EmpRegistrations");
				}
				return _EmpRegistrations;
			}
		}
		
		public void AddToEmpRegistrations(EmpRegistration empRegistration) {
			// Only marks the entity as Added; nothing reaches the database until SaveChanges.
			base.AddObject("EmpRegistrations", empRegistration);
		}
	}
}
namespace MVCSample.Models {
	using System;
	using System.Data.Objects.DataClasses;
	using System.Runtime.Serialization;

	[EdmEntityTypeAttribute(NamespaceName="EmployeeModel", Name="EmpRegistration")]
	[Serializable()]
	[DataContractAttribute(IsReference=true)]
	public class EmpRegistration : EntityObject {
	
		/// <summary>
		/// Builds an entity with its two non-nullable properties set, while Address and City stay
		/// null.
		/// </summary>
		public static EmpRegistration CreateEmpRegistration(int id, string name) {
			EmpRegistration empRegistration = new EmpRegistration();
			empRegistration.Id = id;
			empRegistration.Name = name;
			return empRegistration;
		}
		
		private int _Id;
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public int Id {
			get {
				return _Id;
			}
			set {
				// Change notifications fire only when the key actually changes. The Name, Address
				// and City setters report a change even when the same value is assigned.
				if ((_Id != value)) {
					ReportPropertyChanging("Id");
					_Id = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("Id");
				}
			}
		}
		
		private string _Name;
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public string Name {
			get {
				return _Name;
			}
			set {
				ReportPropertyChanging("Name");
				// Passing false makes a null Name throw a ConstraintException as it is assigned.
				_Name = StructuralObject.SetValidValue(value, false);
				ReportPropertyChanged("Name");
			}
		}
		
		private string _Address;
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public string Address {
			get {
				return _Address;
			}
			set {
				ReportPropertyChanging("Address");
				// Passing true lets Address be null.
				_Address = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("Address");
			}
		}
		
		private string _City;
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public string City {
			get {
				return _City;
			}
			set {
				ReportPropertyChanging("City");
				_City = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("City");
			}
		}
	}
}
namespace MVCSample.Models {
	using System;
	using System.Collections.Generic;

	class Enumerable<T> {
		public Enumerable() {
		}
	}
}
namespace MVCSample.Models {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;
	using System.Web.Mvc;
	
	public class GuestResponse {	
		
		public string Name { get; set; }
		public string Email { get; set; }
		/// <summary>
		/// Nullable, so an unanswered attendance question binds to null instead of false.
		/// </summary>
		public bool? WillAttend { get; set; }
		
		/// <summary>
		/// Editor templates render Id as a hidden field, so it round-trips through the form without
		/// being shown.
		/// </summary>
		[HiddenInput]
		public string Id { get; set; }
	}
}
namespace MVCSample.Models {
	using System;
	using System.Collections.Generic;
	
	public class GuestCheck {
		public string GuestName{get;set;}
		public string GuestPhone{get;set;}		
	}
}
namespace MVCSample.Models {
	using System;
	using System.Collections.Generic;
	
	/// <summary>
	/// Groups the two lists that the RSVP GET action fills for its view.
	/// </summary>
	public class ParentModel {
		public List<GuestResponse> GuestResponse{get;set;}
		public List<GuestCheck> GuestCheck{get;set;}
	}
}
namespace MVCSample.Register {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web.Mvc;
	using MVCSample.Models;
	
	public class Register2Controller : Controller {
		private EmployeeEntities1 dbContext=new EmployeeEntities1();
		protected override void Dispose(bool disposing) {
			if (disposing) {
				dbContext.Dispose();
			}
			base.Dispose(disposing);
		}
		public ActionResult RegisterAction() {		
		return Content("Called RegisterAction method 'MVCSample.Register' ");
		}
		public ActionResult Details(int id) {
			return View();
		}
		public ActionResult Create() {
			return View();
		}

		[HttpPost]
		public ActionResult Create(EmpRegistration modelEmpRegistration) {
			try {
				if (ModelState.IsValid) {
					dbContext.AddToEmpRegistrations(modelEmpRegistration);
					// Nothing is written until SaveChanges; a failure there, such as a null Name,
					// ends in the catch and redisplays the form with its reason.
					dbContext.SaveChanges();
					return RedirectToAction("Verify", "Register");
				}
				return View(modelEmpRegistration);
			}
			catch (Exception ex) {
				ModelState.AddModelError("", ex.GetBaseException().Message);
				return View(modelEmpRegistration);
			}
		}
		public ActionResult Edit(int id) {
			return View();
		}
	
		[HttpPost]
		public ActionResult Edit(int id, FormCollection collection) {
			try {
				return RedirectToAction("Verify", "Register");
			}
			catch {
				return View();
			}
		}

		public ActionResult Delete(int id) {
			return View();
		}
	
		[HttpPost]
		public ActionResult Delete(int id, FormCollection collection) {
			try {
				return RedirectToAction("Verify", "Register");
			}
			catch {
				return View();
			}
		}

	}
}
namespace MVCSample.Services {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web;
	using MVCSample.Models;

	/// <summary>
	/// Owns an EmployeeEntities1 created in its constructor, separate from the controller's own
	/// context.
	/// </summary>
	public class Employee : IEmployee {
		private EmployeeEntities1 dbContext;

		public Employee() {
			dbContext = new EmployeeEntities1();
		}
		IEnumerable<MVCSample.Models.EmpRegistration> IEmployee.GetEmpRegistrationsDetails() {
			// ToList runs the query immediately and returns a materialized list, so the result no
			// longer depends on an open query.
			return dbContext.EmpRegistrations.ToList();
		}
	}
}
namespace MVCSample {
	using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using Unity;

	public class UnityDependencyResolver : IDependencyResolver {
		protected Unity.IUnityContainer container;
		public UnityDependencyResolver(Unity.IUnityContainer container) {
			if (container == null) {
				throw new ArgumentNullException("container");
			}
			this.container = container;
		}
		//resolve registration passed as paramets
		public object GetService(Type serviceType) {
			// Returning null for unregistered types lets MVC fall back to its built-in creation,
			// which is how controllers not in the container are still built.
			if (this.container.IsRegistered(serviceType)) {
				return container.Resolve(serviceType);
			}
			else {
				return null;
			}

		}

		public IEnumerable<object> GetServices(Type serviceType) {
			if (this.container.IsRegistered(serviceType)) {
				return container.ResolveAll(serviceType);
			}
			else {
				// An empty list, rather than null, tells MVC there are no extra registrations for
				// this type, so it keeps its defaults.
				return new List<object>();
			}
		}
	public void Dispose() {
		// Disposing the resolver also disposes the container and anything the container tracks.
		container.Dispose();
	}
	}
	
}
namespace MVCSample.Services {
	using System;
using System.Collections.Generic;
using MVCSample.Models;
	public interface IEmployee	
	{
		/// <summary>
		/// RegisterController depends on this abstraction instead of a concrete data context, and
		/// Unity binds it to Employee.
		/// </summary>
		IEnumerable<EmpRegistration> GetEmpRegistrationsDetails();
	}
}
