using System;
using App.Messaging;


namespace AlbeTec
{
	public partial class MainWdw
	{
		//--------------------------------------------------------------------
		// SetLicense
		//
		// Check a registration code against this computer. A valid code
		// becomes the current license and edition and is stored. An empty or
		// invalid code leaves the unlicensed edition at startup and on reset;
		// one the user entered leaves the license in use and is reported.
		//
		// returns: true when the code is valid
		//--------------------------------------------------------------------
		internal bool SetLicense( string sRegCode, SetLicMode eMode )
		{
			License pLicense = new License( sRegCode, QCrc.CRC32( BackupManager.GetMachineUUID() ) );
			bool bValid = pLicense.IsValidLicenseDefined && !pLicense.Expired;

			if ( bValid )
			{
				License.SetCurrentLicense( pLicense );
				RegistryHelper.SetValue( new QProperty( "_syslk", sRegCode ) );

				// A trial is had once per computer (see ActivateLicense).
				if ( Edition2.EditionCode == Edition.Trial && !SizeFormatter.HasText( RegistryHelper.GetValue( "_ec" ) ) )
					RegistryHelper.SetValue( new QProperty( "_ec", DateTime.Now.ToString( QDateTime.DateOnlyFormatStr, System.Globalization.DateTimeFormatInfo.InvariantInfo ) ) );
			}
			else if ( eMode == SetLicMode.SLM_UserEntry )
			{
				string sMsg = pLicense.IsValidLicenseDefined ? "This registration code has expired." : "This registration code is not valid for this computer.";
				new MyAppException( 4912, sMsg, null,
					MyAppException.ExceptionNotificationType.Dialog | MyAppException.ExceptionNotificationType.Log, "Invalid Registration Code" );
			}
			else
			{
				License.ClearCurrentLicense();
				if ( eMode == SetLicMode.SLM_Reset )
					RegistryHelper.SetValue( new QProperty( "_syslk", string.Empty ) );
			}

			TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Info, "MainWdw::SetLicense(): mode {0}, valid {1}, edition {2}",
				eMode.ToString(), bValid.ToString(), Edition2.EditionCode.ToString() );

			// At startup the profiles and menus are loaded afterwards, with the edition set here.
			if ( ( bValid && eMode == SetLicMode.SLM_UserEntry ) || eMode == SetLicMode.SLM_Reset )
				ReloadEditionSettings2();

			return bValid;
		} //--- SetLicense()
	}
}
