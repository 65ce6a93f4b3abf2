/*
 * Lets the user repeat the print of the active cut job's media area, then continue to the cut
 * settings page.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DraveBex.Cutting;
using DraveBex.Models;

namespace DraveBex.ViewModels.Send;

internal partial class PrintingViewModel : ViewModelBase
{
	private readonly ICutJobManager cutJobManager;
	private readonly Printing print;

	public PrintingViewModel(ICutJobManager cutJobManager) : base()
	{
		this.cutJobManager = cutJobManager;
		this.print = new Printing();
	}

	public void RepeatPrint()
	{
		var cutJob = cutJobManager.ActiveCutJob;
		var cutter = cutJob.GetCutter;
		bool isNone = cutJob.CuttingMat.MatType == MatType.None;
		bool isCameoProMk2 = cutter.IsCameoProMk2;
		// Each call sends a fresh print with the current job's media rectangle and leaves the page
		// where it is.
		print.Print(cutJob.MediaSpec.MediaRect, isNone, isCameoProMk2);
	}

	[RelayCommand]
	private Task Continue()
	{
		return NavigationService.NavigateToAsync<SettingsViewModel>();
	}
}
