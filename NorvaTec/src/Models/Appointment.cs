using System;
using System.Collections.Generic;
using System.Globalization;

namespace NorvaTec.Models
{
    /// <summary>
    /// An appointment as the API gives it, plus what the lists and the calendar show of it. The
    /// status colour follows the calendar legends: upcoming ones are blue (pending or confirmed),
    /// orange (date change in process) or red (cancelation in process), and green once confirmed
    /// at the hospital with a ticket; past ones are blue when the patient attended and red when
    /// not.
    /// </summary>
    public class Appointment
    {
        private const string BlueColor = "#3C91BF";
        private const string OrangeColor = "#F39200";
        private const string RedColor = "#F73C33";
        private const string GreenColor = "#B5C705";

        public Appointment()
        {
        }

        public Appointment(bool isUpcoming)
        {
            this.IsUpcoming = isUpcoming;
        }

        public string Id { get; set; }
        public string IdPatient { get; set; }
        public string Title { get; set; }
        public DateTime Timestamp { get; set; }
        public AppointmentStatus Status { get; set; }
        public string Place { get; set; }
        public string Doctor { get; set; }
        public bool IsHospitalized { get; set; }
        public bool HasAttended { get; set; }
        public string IdJustificationFile { get; set; }
        public List<AppointmentAttachedDocument> Documents { get; set; } = new List<AppointmentAttachedDocument>();
        public QmaticTicket Ticket { get; set; }

        /// <summary>
        /// Set by the view models: true for the upcoming and Qmatic lists, false for the archive.
        /// </summary>
        public bool IsUpcoming { get; set; }

        public bool NeedShowDetailButton { get; set; } = true;

        public bool NotNeedShowDetailButton => !this.NeedShowDetailButton;

        /// <summary>
        /// Day key of the lists and the calendar, for example "03/02/2021".
        /// </summary>
        public string DateString => this.Timestamp.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

        public string TimeString => this.Timestamp.ToString("HH:mm", CultureInfo.InvariantCulture);

        public bool IsNotHospitalized => !this.IsHospitalized;

        /// <summary>
        /// Confirmed at the hospital's queue system: the card shows the ticket instead of the
        /// date, place and doctor. A ticket that the Qmatic check found not valid does not count.
        /// </summary>
        public bool IsConfirmed => this.Ticket != null && this.Status != AppointmentStatus.QMATIC_NOT_CONFIRMED;

        public bool IsNotConfirmed => !this.IsConfirmed;

        /// <summary>
        /// Past appointments show no status band.
        /// </summary>
        public bool NeedShowStatus => this.IsUpcoming;

        public string StatusColor
        {
            get
            {
                if (!this.IsUpcoming)
                {
                    return this.HasAttended ? BlueColor : RedColor;
                }

                if (this.IsConfirmed)
                {
                    return GreenColor;
                }

                switch (this.Status)
                {
                    case AppointmentStatus.PROCESSING_DATE_CHANGE:
                        return OrangeColor;
                    case AppointmentStatus.PROCESSING_CANCELATION:
                        return RedColor;
                    default:
                        return BlueColor;
                }
            }
        }

        public string TextColor => "#FFFFFF";

        public string StatusText
        {
            get
            {
                if (!this.IsUpcoming)
                {
                    return this.HasAttended ? "Cita presentada" : "Cita no presentada";
                }

                if (this.IsConfirmed)
                {
                    return "Cita confirmada";
                }

                switch (this.Status)
                {
                    case AppointmentStatus.CONFIRMED:
                        return "Cita confirmada";
                    case AppointmentStatus.PROCESSING_DATE_CHANGE:
                        return "Cita en procés de canvi de data";
                    case AppointmentStatus.PROCESSING_CANCELATION:
                        return "Cita en procés d'anul·lació";
                    default:
                        return "Cita pendent de confirmar";
                }
            }
        }

        public string StatusIcon
        {
            get
            {
                if (!this.IsUpcoming)
                {
                    return this.HasAttended ? "icona_estat_cita_confirmada" : "icona_estat_cita_anullacio";
                }

                if (this.IsConfirmed)
                {
                    return "icona_estat_cita_confirmada";
                }

                switch (this.Status)
                {
                    case AppointmentStatus.CONFIRMED:
                        return "icona_estat_cita_confirmada";
                    case AppointmentStatus.PROCESSING_DATE_CHANGE:
                        return "icona_estat_cita_canvi_data";
                    case AppointmentStatus.PROCESSING_CANCELATION:
                        return "icona_estat_cita_anullacio";
                    default:
                        return "icona_estat_cita_pendent";
                }
            }
        }
    }
}
